/*
 * Declares value sets for rule conditions, for how conditions combine, for rule kinds and for
 * target image formats.
 */
namespace WelnoTix.ObjectExtensions
{
    public enum ConditionOperator
    {
        Equals,
        NotEquals,
        GreaterThan,
        LessThan,
        Contains,
        IsNull,
        IsNotNull
    }

    public enum LogicOperator
    {
        And,
        Or
    }

    public enum RuleType
    {
        Equality,
        ValueMap,
        Conditional
    }

    public enum TargetImageFormats
    {
		Jpg,
		Jpeg,
        Png,
		Bmp,
		Gif,
		Tiff,
		WebP,
		Icon,
		Svg,
		Eps
	}
}
