/*
 * Represents one trainable connection from a father cell to a son cell, holding its current value
 * and the rule that updates it. A training step calls one of the updateError overloads once the
 * son's error is known: the first reads error and input from the linked cells, and the second
 * takes them as arguments. MOMENTUM and L2_REGULARIZATION are 0 and USE_SMORMS3 is false, so each
 * step reduces to lRate times error times input.
 */
using System;
using garvoVo.BaseLogic.Tools;

namespace garvoVo.Logic.TXM.AI
{
  public class NNWeight
  {
    public static readonly float EPSILON = 0.00000001f;

    readonly float MOMENTUM = 0;

    readonly float L2_REGULARIZATION = 0;

    public float value;
    public float priorChange;
    public NNCell father;
    public NNCell son;

    /// <summary>
    /// Running state for the SMORMS3 branch: a memory length, the averaged gradient and the
    /// averaged squared gradient.
    /// </summary>
    float mem;
    float meanGrad;
    float meanSqGrad;

    readonly bool USE_SMORMS3 = false;

    /// <summary>
    /// rand.NextDouble() * 3.464 - 1.732 is uniform over roughly [-√3, √3), whose standard
    /// deviation is 1, so the weight's spread equals stdDev. A stdDev of 0 gives a fixed 0.1
    /// instead.
    /// </summary>
    public NNWeight(NNCell f, NNCell s, float stdDev, CoreClrRandom rand)
    {
      if (stdDev == 0)
      {
        this.value = 0.1f;
      }
      else
      {
        this.value = (float)(rand.NextDouble() * 3.464 - 1.732) * stdDev;
      }
      this.priorChange = 0;
      this.father = f;
      this.son = s;

      this.mem = 1;
      this.meanGrad = 0;
      this.meanSqGrad = 0;
    }

    /// <summary>
    /// Example: lRate 0.01, son error 0.5 and father output 2 give a change of 0.01. A NaN change,
    /// or one larger than 1 in size, throws before value is touched, so the weight keeps its old
    /// value.
    /// </summary>
    public void updateError(float lRate, string message = "")
    {
      float change = 0;
      if (USE_SMORMS3)
      {
        float g = 1.0f / (1.0f + mem);
        float gradientSingle = this.son.error * this.father.output;

        this.meanGrad = (1 - g) * this.meanGrad + g * gradientSingle;
        this.meanSqGrad = (1 - g) * this.meanSqGrad + g * gradientSingle * gradientSingle;

        float lr = this.meanGrad * this.meanGrad / (this.meanSqGrad + EPSILON);
        if (lr > lRate)
        {
          lr = lRate;
        }
        lr = lr / (float)Math.Sqrt(this.meanSqGrad + EPSILON);

        this.mem = 1 + this.mem * (1 - this.meanGrad * this.meanGrad / (this.meanSqGrad + EPSILON));

        change = gradientSingle * lr;
      }
      else
      {
        change = lRate * (this.son.error * this.father.output - L2_REGULARIZATION * this.value) + MOMENTUM * this.priorChange;
      }

      if (float.IsNaN(change) || Math.Abs(change) > 1)
      {
        throw new Exception("Problem with weights");
      }

      this.value += change;
      this.priorChange = change;
    }

    /// <summary>
    /// Applies the same rule with the error and the input supplied by the caller instead of read
    /// from son and father.
    /// </summary>
    public void updateError(float lRate, float err, float fatherVal, string message = "")
    {
      float change = 0;
      if (USE_SMORMS3)
      {
        float g = 1.0f / (1.0f + mem);
        float gradientSingle = err * fatherVal;

        this.meanGrad = (1 - g) * this.meanGrad + g * gradientSingle;
        this.meanSqGrad = (1 - g) * this.meanSqGrad + g * gradientSingle * gradientSingle;

        float lr = this.meanGrad * this.meanGrad / (this.meanSqGrad + EPSILON);
        if (lr > lRate)
        {
          lr = lRate;
        }
        lr = lr / (float)Math.Sqrt(this.meanSqGrad + EPSILON);

        this.mem = 1 + this.mem * (1 - this.meanGrad * this.meanGrad / (this.meanSqGrad + EPSILON));

        change = gradientSingle * lr;
      }
      else
      {
        change = lRate * (err * fatherVal - L2_REGULARIZATION * this.value) + MOMENTUM * this.priorChange;
      }

      if (float.IsNaN(change) || Math.Abs(change) > 1)
      {
        throw new Exception("Problem with weights");
      }

      this.priorChange = change;
      this.value += change;
    }
  }
}
