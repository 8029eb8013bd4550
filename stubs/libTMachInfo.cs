// Stand-in for the libTMachInfo library, which can't be had: lists registry subkeys under the
// current user.
using Microsoft.Win32;

namespace libTMachInfo
{
    public class CMachInfo
    {
        public enum ReturnCode { TMRC_SUCCESS, TMRC_KEY_NOT_FOUND }

        public ReturnCode EnumRegSubKeys(out string[] asSubKeys, string sKeyPath)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(sKeyPath))
            {
                asSubKeys = (rk == null) ? new string[0] : rk.GetSubKeyNames();
                return (rk == null) ? ReturnCode.TMRC_KEY_NOT_FOUND : ReturnCode.TMRC_SUCCESS;
            }
        }
    }
}
