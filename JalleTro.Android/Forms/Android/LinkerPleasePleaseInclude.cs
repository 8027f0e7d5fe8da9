/*
 * Constructing it initializes SQLitePCL's embedded native SQLite provider.
 */
using SQLitePCL;

namespace JalleTro.Forms.Android
{
    public class LinkerPleasePleaseInclude
    {
        public LinkerPleasePleaseInclude() 
        {
                lib.embedded.Init();
        }
    }
}
