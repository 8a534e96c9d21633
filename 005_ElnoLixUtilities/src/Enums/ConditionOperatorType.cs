using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Operator of a rule trigger condition; the numbers are those of <see cref="OperatorsType"/>.
    /// </summary>
    public enum ConditionOperatorType
    {
        [Description("Equals")]
        Equal = OperatorsType.Equals,
        [Description("Is not equal to")]
        NotEqual = OperatorsType.IsNotEqualTo,
        [Description("Text contains")]
        Contains = OperatorsType.TextContains,
        [Description("Text does not contain")]
        NotContains = OperatorsType.TextDoesNotContain,
        [Description("Is greater than")]
        GreaterThan = OperatorsType.IsGreaterThan,
        [Description("Is less than")]
        LessThan = OperatorsType.IsLessThan,
        [Description("Is greater than (or equal to)")]
        GreaterThanEqual = OperatorsType.IsGreaterThanOrEqualTo,
        [Description("Is less than (or equal to)")]
        LessThanEqual = OperatorsType.IsLessThanOrEqualTo
    }
}
