/*
 * Defines the cells of a feed-forward network trained by backpropagation: each cell holds an
 * output for the forward pass and an error for the backward pass, and NNWeight objects link a
 * father cell to a son cell. Input nodes have their output written from outside and only pass
 * error backward, while neurons squash the weighted sum of their fathers' outputs. refresh must
 * run over cells in forward order so fathers are current, and errorUpdate in reverse order so
 * sons' errors are already set. errorUpdate on a cell with no outgoing weights leaves its error at
 * zero, so output errors have to be set directly.
 */
using System;

namespace garvoVo.Logic.TXM.AI
{
  public abstract class NNCell
  {
    public float output;
    public float error;
    public NNWeight[] inputWeights;
    public NNWeight[] outputWeights;
    public abstract void refresh();
    public abstract void errorUpdate();
  }

  class NNInputNode : NNCell
  {
    public NNInputNode()
    {
      this.output = 0;
    }

    public override void refresh()
    {
    }
    /// <summary>
    /// Sums each outgoing weight times its son's error, with no derivative factor because an input
    /// applies no squashing.
    /// </summary>
    public override void errorUpdate()
    {
      this.error = 0;
      foreach (NNWeight w in this.outputWeights)
      {
        this.error += w.value * w.son.error;
      }
    }
  }

  public class NNNeuron : NNCell
  {
    private SQUASHING squash;

    /// <summary>
    /// LECUN_TANH has the same value as EXT_TANH, so it takes the EXT_TANH branches.
    /// </summary>
    public enum SQUASHING
    {
      LINEAR,
      TANH,
      FLAT_TANH,
      EXT_TANH,
      LECUN_TANH = EXT_TANH,
      LOGISTIC,
      LIN_RECT,
    }
    public NNNeuron(SQUASHING s)
    {
      squash = s;
    }

    private float getOutput()
    {
      return this.output;
    }
    private void setOutput(float value)
    {
      this.output = value;
    }
    private void setError(float value)
    {
      this.error = value;
    }
    private bool isInput()
    {
      return this.inputWeights.Length == 0;
    }
    private bool isOutput()
    {
      return this.outputWeights.Length == 0;
    }

    /// <summary>
    /// Computes the slope from the already squashed output rather than the raw sum, so refresh must
    /// have run first. Most branches floor the slope at 0.05 so that saturated neurons still pass
    /// some error back.
    /// </summary>
    private float derivative()
    {
      float dev = this.output;
      switch (squash)
      {
        case SQUASHING.LINEAR: return 1;
        case SQUASHING.TANH:
          {
            if (dev * dev > 0.95) return 0.05f;
            return 1 - dev * dev;
          }
        case SQUASHING.FLAT_TANH:
          {
            // For y = s / (1 + |s|), 1 - |y| equals 1 / (1 + |s|), and squaring that gives the
            // exact slope 1 / (1 + |s|)^2.
            if (dev > 0)
              dev = (1 - dev) * (1 - dev);
            else
              dev = (1 + dev) * (1 + dev);
            if (dev < 0.05) return 0.05f;
            return dev;
          }
        case SQUASHING.EXT_TANH:
          {
            // This is the slope of 1.7159 * tanh(2/3 * s) written in terms of the output y: 1.7159
            // * 2/3 = 1.14393 and (2/3) / 1.7159 = 0.3885.
            dev = 1.14393f - 0.3885f * dev * dev;
            if (dev < 0.05) return 0.05f;
            return dev;
          }
        case SQUASHING.LOGISTIC:
          {
            dev = dev * (1 - dev);
            if (dev < 0.05) return 0.05f;
            return dev;
          }
        case SQUASHING.LIN_RECT:
          {
            if (dev > NNWeight.EPSILON)
            {
              return 1f;
            }
            else
            {
              return 0;
            }
          }
        default:
          {
            throw new System.Exception("Unrecognized squashing function!");
          }
      }
    }

    public override void refresh()
    {
      float sum = 0.0f;
      for (int i = 0; i < inputWeights.Length; i++)
      {
        sum += this.inputWeights[i].value * this.inputWeights[i].father.output;
      }
      switch (this.squash)
      {
        case SQUASHING.LINEAR:
          {
            this.output = sum;
          } break;
        case SQUASHING.TANH:
          {
            // Beyond ±10, tanh rounds to ±1 in float precision, so the saturated value is used
            // directly.
            if (sum > 10)
            {
              this.output = 1;
            }
            else if (sum < -10)
            {
              this.output = -1;
            }
            else
            {
              this.output = (float)Math.Tanh(sum);
            }
          } break;
        case SQUASHING.FLAT_TANH:
          {
            this.output = sum / (1 + Math.Abs(sum));
          } break;
        case SQUASHING.EXT_TANH:
          {
            this.output = 1.7159f * (float)Math.Tanh(0.666667 * sum);
          } break;
        case SQUASHING.LOGISTIC:
          {
            if (sum > 10)
            {
              this.output = 1;
            }
            else if (sum < -10)
            {
              this.output = 0;
            }
            else
            {
              this.output = 1 / (1 + (float)Math.Exp(-sum));
            }
          } break;
        case SQUASHING.LIN_RECT:
          {
            if (sum > NNWeight.EPSILON)
            {
              output = sum;
            }
            else
            {
              output = 0;
            }
          } break;
        default:
          {
            throw new System.Exception("Unrecognized squashing function!\n");
          }
      }
    }

    public override void errorUpdate()
    {
      this.error = 0;
      // A rectified neuron whose output is below EPSILON passes no error back, which matches its
      // zero slope and skips the loop.
      if (squash == SQUASHING.LIN_RECT && output < NNWeight.EPSILON) return;
      foreach (NNWeight w in this.outputWeights)
      {
        this.error += w.value * w.son.error;
      }
      this.error *= derivative();
    }


  }
}
