/*
 * Carries three strings describing a system (its OS, its OS language and the value named Mtm) as
 * plain get/set properties. Each is null until set, and nothing checks their form.
 */
namespace Rendavan.Beans
{
    public class SystemProperties
    {
        private string os;
        private string osLanguage;
        private string mtm;

        public SystemProperties()
        {
        }

        public string Os
        {
            get
            {
                return os;
            }
            set
            {
                os = value;
            }
        }

        public string OsLanguage
        {
            get
            {
                return osLanguage;
            }
            set
            {
                osLanguage = value;
            }
        }

        public string Mtm
        {
            get
            {
                return mtm;
            }
            set
            {
                mtm = value;
            }
        }
    }
}
