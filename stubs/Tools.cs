// Stand-in for the garvoVo platform library (garvoVo.BaseLogic.Tools): only the members TXM calls.
using System;
using System.Collections.Generic;

namespace garvoVo.BaseLogic.Tools
{
    /// <summary>Seeded random numbers: the same seed gives the same game again.</summary>
    [Serializable]
    public class CoreClrRandom
    {
        private readonly Random random;

        public CoreClrRandom(int seed)
        {
            random = new Random(seed);
        }

        public int Next() => random.Next();
        public int Next(int max) => random.Next(max);
        public int Next(int min, int max) => random.Next(min, max);
        public double NextDouble() => random.NextDouble();
    }

    /// <summary>Runs the action registered for an object's runtime type.</summary>
    public class TypeSwitch
    {
        private readonly Dictionary<Type, Action<object>> cases = new Dictionary<Type, Action<object>>();

        public TypeSwitch Case<T>(Action<T> action)
        {
            cases[typeof(T)] = o => action((T)o);
            return this;
        }

        public void Switch(object o)
        {
            if (!cases.TryGetValue(o.GetType(), out var action))
                throw new NotSupportedException("No case for " + o.GetType().Name);
            action(o);
        }
    }
}
