/*
 * Navigation change for a form identified by uuid, with an optional instance index, a title and an
 * activation flag; collected in ProcessQuestionModel.NavigationUpdates.
 */
namespace JalleTro.Engine.Wrapper
{
    public class ProcessNavigationUpdate
    {
        public string FormUuid { get; set; } 

        public int? Index { get; set; }

        public bool IsActivated { get; set; }

        public string Title { get; set; }

        public ProcessNavigationUpdate(string formUuid, int? index, string title, bool isActivated)
        {
            FormUuid = formUuid;
            Index = index;
            Title = title;
            IsActivated = isActivated;
        }
    }
}
