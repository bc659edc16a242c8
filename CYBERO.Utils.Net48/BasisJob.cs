/*
 * Base for units of work that a caller runs through Process, with logging inherited from
 * BaseObject.
 */
namespace CYBERO.Utils
{
    public abstract class BasisJob : BaseObject
    {
        #region Public

        public abstract void Process();

        #endregion
    }
}
