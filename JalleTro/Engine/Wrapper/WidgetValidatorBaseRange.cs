/*
 * Stores the min and max bounds that the typed range validators compare parsed answers against.
 */
namespace JalleTro.Engine.Wrapper
{
    public abstract class WidgetValidatorBaseRange<T> : WidgetValidatorBase
    {
        protected readonly T min;
        protected readonly T max;

        protected WidgetValidatorBaseRange(T min, T max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
