// Stand-in for the Doppelganger.Formator library: formats French phone numbers.
namespace Doppelganger.Formator.Implementations
{
    public static class PhoneNumberFormatter
    {
        /// <summary>
        /// Digits only, a leading +33 or 0033 becomes 0, then the ten digits in pairs separated by spaces;
        /// what is not a French number comes back as it was given.
        /// </summary>
        public static string? FormatePhoneNumber(string phoneNumber)
        {
            var digits = new string(phoneNumber.Where(char.IsDigit).ToArray());
            if (phoneNumber.TrimStart().StartsWith('+') && digits.StartsWith("33")) digits = "0" + digits[2..];
            else if (digits.StartsWith("0033")) digits = "0" + digits[4..];
            if (digits.Length != 10 || digits[0] != '0') return phoneNumber;
            return string.Join(' ', digits.Chunk(2).Select(pair => new string(pair)));
        }
    }
}
