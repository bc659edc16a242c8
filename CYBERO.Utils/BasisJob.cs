/*
 * Abstract base adding a required Process method to the BaseObject logging.
 */
namespace CYBERO.Utils
{
    public abstract class BasisJob : BaseObject
    {

        protected BasisJob()
        {
        }

        public abstract void Process();
    }
}
