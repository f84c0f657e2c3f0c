/*
 * Immutable outcome of an activation attempt, built only through the two factory methods, so the
 * text fields are never null.
 */
namespace WelnoMex.Models
{
    internal sealed class ActivationResult
    {
        /// <summary>
        /// Null text becomes an empty string, so callers can display any field without a null
        /// check.
        /// </summary>
        private ActivationResult(bool success, string message, string hint, string quotaSummary, bool isMachineClockTampered)
        {
            Success = success;
            Message = message ?? string.Empty;
            Hint = hint ?? string.Empty;
            QuotaSummary = quotaSummary ?? string.Empty;
            IsMachineClockTampered = isMachineClockTampered;
        }

        public bool Success { get; }

        public string Message { get; }

        public string Hint { get; }

        public string QuotaSummary { get; }

        public bool IsMachineClockTampered { get; }

        /// <summary>
        /// A null message falls back to a default success text, and the hint is always empty.
        /// </summary>
        public static ActivationResult CreateSuccess(string message, string quotaSummary)
        {
            return new ActivationResult(
                true,
                message ?? "License activated successfully.",
                string.Empty,
                quotaSummary ?? string.Empty,
                false);
        }

        /// <summary>
        /// A blank or whitespace message is replaced with a generic one, and the quota summary is
        /// always empty on failure.
        /// </summary>
        public static ActivationResult CreateFailure(string message, string hint, bool isMachineClockTampered = false)
        {
            if (string.IsNullOrWhiteSpace(message))
                message = "Activation failed.";

            return new ActivationResult(
                false,
                message,
                hint ?? string.Empty,
                string.Empty,
                isMachineClockTampered);
        }
    }
}
