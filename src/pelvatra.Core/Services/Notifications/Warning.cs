/*
 * Data for one warning: a title, message text and the priority that orders it among warnings.
 */
namespace pelvatra.Core.Services.Notifications
{   
    public class Warning  
    {
        public int Priority { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public Warning() 
        {
            
        }
    }
}
