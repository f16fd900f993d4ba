/*
 * Data for one tip: its text and its ordering priority.
 */
namespace pelvatra.Core.Services.Notifications
{   
    public class Tip  
    {
        public int Priority { get; set; }

        public string Message { get; set; }

        public Tip() 
        {
            
        }
    }
}
