/*
 * Takes no arguments and always carries the code "M02005" with two fixed Parameters entries.
 */
namespace JalleTro.Exceptions
{
    public class MagnumSyncNeededException : MagnumException
    {
        public MagnumSyncNeededException() : base(ExceptionGroup.M02 + "005", "Synchronization is needed")
        {
            Parameters = new[]{"test","test"};
        }
    }
}
