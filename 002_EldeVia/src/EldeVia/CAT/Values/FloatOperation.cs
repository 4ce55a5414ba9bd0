/*
 * Applies one arithmetic step to a float, using an operand read from a FloatValue for the given
 * context. Remove maps a transformed result back through the same operator, so callers can recover
 * the input.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    [System.Serializable]
    public class FloatOperation {
        public Operator op;
        public FloatValue modifier;

        public FloatOperation() { }
        /// <summary>
        /// Operators without a case return the input unchanged. A zero operand follows float rules
        /// and gives infinity or NaN rather than throwing. Log10 ignores the operand.
        /// </summary>
        public float Apply(CATContext context, float input) {
            float operand = modifier.GetValue(context);
            switch (op) {
            case Operator.Add:
                return input + operand;
            case Operator.Divide:
                return input / operand;
            case Operator.Divmod:
                return input % operand;
            case Operator.Exponent:
                return (float)System.Math.Pow(input, operand);
            case Operator.Floordiv:
                return (float)System.Math.Floor(input / operand);
            case Operator.Multiply:
                return input * operand;
            case Operator.Subtract:
                return input - operand;
            case Operator.Log10:
                return (float)System.Math.Log10(input);
            }
            return input;
        }
        /// <summary>
        /// Runs the operator the other way: Add 3 turns 10 back into 7, Exponent 2 takes the square
        /// root, and Log10 raises 10 to the input.
        /// </summary>
        public float Remove(CATContext context, float input) {
            float operand = modifier.GetValue(context);
            switch (op) {
            case Operator.Add:
                return input - operand;
            case Operator.Divide:
                return input * operand;
            case Operator.Divmod:
                return input * operand;
            case Operator.Exponent:
                return (float)System.Math.Pow(input, 1f / operand);
            case Operator.Floordiv:
                return input * operand;
            case Operator.Multiply:
                return input / operand;
            case Operator.Subtract:
                return input + operand;
            case Operator.Log10:
                return (float)System.Math.Pow(10, input);
            }
            return input;
        }

    }
}
