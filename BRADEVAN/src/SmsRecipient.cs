using System;
using System.Linq;

namespace BRADEVAN
{
    /// <summary>A text-message recipient, reached through the carrier's email-to-SMS gateway.</summary>
    [Serializable]
    public class SmsRecipient
    {
        public string PhoneNumber { get; set; }
        public string Gateway { get; set; }

        /// <summary>The gateway mail address: the number's digits at the carrier's gateway domain, or null when either part is missing.</summary>
        public string SmsAddress
        {
            get
            {
                string digits = new string((PhoneNumber ?? "").Where(char.IsDigit).ToArray());
                return digits.Length == 0 || string.IsNullOrWhiteSpace(Gateway) ? null : digits + "@" + Gateway.Trim().TrimStart('@');
            }
        }
    }
}
