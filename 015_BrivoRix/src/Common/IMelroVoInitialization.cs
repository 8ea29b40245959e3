/*
 * Contract for a single initialization step run through Execute.
 */
namespace BrivoRix.Common
{
    public interface IMelroVoInitialization
    {
        void Execute();
    }
}
