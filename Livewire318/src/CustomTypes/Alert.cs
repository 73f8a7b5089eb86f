/*
 * A message for the user, shown by the message box window: a title and a description.
 */
namespace Livewire318.CustomTypes
{
    public class Alert
    {
        public Alert(string Title, string Description)
        {
            this.Title = Title;
            this.Description = Description;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }
    }
}
