/*
 * Specialises the PKCS#11 base so that every token is accepted once its label is printed, and only
 * certificates labelled CACERT or USERCERT are listed.
 */
using zentaLio.application.windsys.common;

namespace zentaLio
{
    //--
    // PKCS#11 証明書操作
    // CACERT, USERCERTのみ取得対象とする。
    //--
    public class Pkcs11Cert : Pkcs11Mac
    {
        protected override bool CheckTokenLabel(string label)
        {
            Console.WriteLine(label);
            return true;
        }

        protected override bool CheckCertLabel(string label)
        {
            if (label != "CACERT" && label != "USERCERT")
            {
                return false;
            }

            return true;
        }
    }
}
