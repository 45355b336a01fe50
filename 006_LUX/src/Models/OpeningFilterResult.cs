/*
 * Immutable pass-or-reject verdict for an opening; the private constructor means results come only
 * from Passed, with a null reason, or from Rejected with the given reason.
 */
namespace LUX.Models
{
    public class OpeningFilterResult
    {
        public bool IsValid { get; }
        public string RejectReason { get; }

        private OpeningFilterResult(bool isValid, string rejectReason)
        {
            IsValid = isValid;
            RejectReason = rejectReason;
        }

        public static OpeningFilterResult Passed() => new OpeningFilterResult(true, null);
        public static OpeningFilterResult Rejected(string reason) => new OpeningFilterResult(false, reason);
    }
}
