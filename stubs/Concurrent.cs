// Stand-in for the garvoVo platform library (ParallelLib and Concurrent): hands on to System.Threading.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace garvoVo.BaseLogic.ParallelLib.Threading.Tasks
{
    public static class Parallel
    {
        public static void For(int fromInclusive, int toExclusive, Action<int> body)
            => System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, body);

        public static void ForEach<T>(IEnumerable<T> source, Action<T> body)
            => System.Threading.Tasks.Parallel.ForEach(source, body);
    }
}

namespace garvoVo.BaseLogic.Concurrent
{
    public class MonoConcurrentQueue<T>
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        public bool IsEmpty => queue.IsEmpty;

        public void Enqueue(T item) => queue.Enqueue(item);

        public bool TryDequeue(ref T item) => queue.TryDequeue(out item);
    }
}
