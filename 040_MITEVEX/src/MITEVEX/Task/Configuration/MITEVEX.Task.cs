/*
 * Supplies the fixed 5000 millisecond interval used by the task module's polling timer.
 */
namespace MITEVEX.Task.Configuration
{
    public class Config
    {
        public static long ScheduleTimePeriod
        {
            get
            {
                return 5000;
            }
        }
    }
}
