/*
 * The integer counterpart of the float operation. Apply runs one arithmetic step with an operand
 * from an IntegerValue, and Remove maps a result back the other way.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    [System.Serializable]
    public class IntegerOperation {
        public Operator op;
        public IntegerValue modifier;

        public IntegerOperation() { }
        /// <summary>
        /// Operators without a case, such as Log10, leave the input unchanged. Divide truncates
        /// toward zero (-7/2 is -3), while Floordiv rounds down (-7/2 is -4). A zero operand throws
        /// for Divide and Divmod.
        /// </summary>
        public int Apply(CATContext context, int input) {
            int operand = modifier.GetValue(context);
            switch (op) {
            case Operator.Add:
                return input + operand;
            case Operator.Divide:
                return input / operand;
            case Operator.Divmod:
                return input % operand;
            case Operator.Exponent:
                return (int)System.Math.Pow(input, operand);
            case Operator.Floordiv:
                return (int)(System.Math.Floor((double)input / operand));
            case Operator.Multiply:
                return input * operand;
            case Operator.Subtract:
                return input - operand;
            }
            return input;
        }
        /// <summary>
        /// Exponent takes the operand-th root in double math and truncates it, so removing Exponent
        /// 2 from 10 gives 3.
        /// </summary>
        public int Remove(CATContext context, int input) {
            int operand = modifier.GetValue(context);
            switch (op) {
            case Operator.Add:
                return input - operand;
            case Operator.Divide:
                return input * operand;
            case Operator.Divmod:
                return input * operand;
            case Operator.Exponent:
                return (int)System.Math.Pow(input, 1f / operand);
            case Operator.Floordiv:
                return input * operand;
            case Operator.Multiply:
                return input / operand;
            case Operator.Subtract:
                return input + operand;
            }
            return input;
        }
    }
}
