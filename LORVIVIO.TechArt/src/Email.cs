/*
 * Checks an email address by parsing it with MailAddress and accepting it only if the parsed
 * address equals the input exactly.
 */
using System;
using System.Net.Mail;

namespace LORVIVIO.TechArt
{
    public static class Email
    {
        public static bool IsValidAddress(String EmailAddress)
        {
            try
            {
                MailAddress mailAddress = new MailAddress(EmailAddress);
                // Input the parser accepts but reshapes, such as a display-name form, fails this
                // equality test.
                return (mailAddress.Address == EmailAddress);
            }
            catch
            {
                return false;
            }
        }
    }
}
