/*
 * Pairs a life's index, full name and icon with that life's navigation model.
 */
namespace JalleTro.Engine.Wrapper
{
    public class LifeNavigationModel
    {
        public int LifeIndex { get; set; }

        public string FullName { get; set; }

        public string Icon { get; set; }

        public virtual NavigationModel NavigationModel { get; set; }
    }
}
