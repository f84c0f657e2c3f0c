/*
 * Detects the machine clock being set backwards between runs. For each product id it keeps the
 * latest and the highest UTC times seen in a DPAPI-encrypted state file, signed with an HMAC whose
 * key sits in a second encrypted file. ValidateOrUpdate loads the state and compares the current
 * time against both stored times with a five-minute tolerance. It then either advances the stored
 * times or sets a tamper flag that persists. Every write goes through SaveState, which recomputes
 * the MAC before encrypting. Any exception while checking, including a corrupt, half-missing or
 * wrongly signed file, is reported as tampering.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace WelnoMex
{
    /// <summary>
    /// Outcome of a clock check. Success is derived from Status, and in the results
    /// MachineClockGuard builds, TamperDetected is true exactly when Success is false.
    /// </summary>
    internal sealed class MachineClockValidationResult
    {
        public MachineClockValidationStatus Status { get; set; }

        public string Message { get; set; }

        public bool TamperDetected { get; set; }

        public bool Success
        {
            get { return Status == MachineClockValidationStatus.Valid; }
        }
    }

    internal static class MachineClockGuard
    {
        /// <summary>
        /// Both values are extra DPAPI entropy, so each file only decrypts with its matching value
        /// under the same Windows user. Changing either string makes existing files unreadable, and
        /// ValidateOrUpdate then reports a failure.
        /// </summary>
        private static readonly byte[] StateEntropy = Encoding.UTF8.GetBytes("PrinoVex.MachineClockGuard.State/v1");
        private static readonly byte[] MacEntropy = Encoding.UTF8.GetBytes("PrinoVex.MachineClockGuard.Key/v1");
        /// <summary>
        /// Backward drift allowed before it counts as a rollback: with a stored time of 10:00, a
        /// current time of 09:56 passes but 09:54 fails.
        /// </summary>
        private static readonly TimeSpan RollbackTolerance = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Creates fresh state on first run and returns success. Otherwise it advances the stored
        /// times when the clock has not gone back, and fails with ReactivationRequired when it has.
        /// It does not throw, because the catch turns every exception into a failure.
        /// </summary>
        public static MachineClockValidationResult ValidateOrUpdate(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId))
                return CreateFailure("The activation details have been modified. Please activate the product again.");

            try
            {
                var currentUtc = DateTimeOffset.UtcNow;
                var state = LoadState(productId);

                if (state == null)
                {
                    // Neither file exists yet, so this is a first run and the current time becomes
                    // both baselines.
                    SaveState(productId, CreateFreshState(currentUtc));
                    return CreateSuccess();
                }

                // A set flag stays saved across runs until the clock is back within tolerance of
                // MaxSeenUtc; only then is it cleared and the call treated as valid.
                if (state.TamperFlag)
                {
                    if (CanRecoverFromTamper(state, currentUtc))
                    {
                        state.TamperFlag = false;
                        state.LastSeenUtc = currentUtc;
                        if (currentUtc > state.MaxSeenUtc)
                            state.MaxSeenUtc = currentUtc;

                        SaveState(productId, state);
                        return CreateSuccess();
                    }

                    return CreateFailure("The activation details have been modified. Please activate the product again.");
                }

                if (currentUtc < state.LastSeenUtc.Subtract(RollbackTolerance))
                {
                    // The flag is saved before returning, so later calls also fail until
                    // CanRecoverFromTamper allows recovery.
                    state.TamperFlag = true;
                    SaveState(productId, state);
                    return CreateFailure("The activation details have been modified. Please activate the product again.");
                }

                if (currentUtc < state.MaxSeenUtc.Subtract(RollbackTolerance))
                {
                    state.TamperFlag = true;
                    SaveState(productId, state);
                    return CreateFailure("The activation details have been modified. Please activate the product again.");
                }

                // LastSeenUtc always follows the clock, while MaxSeenUtc only moves forward and
                // keeps the highest time ever observed.
                state.LastSeenUtc = currentUtc;
                if (currentUtc > state.MaxSeenUtc)
                    state.MaxSeenUtc = currentUtc;

                SaveState(productId, state);
                return CreateSuccess();
            }
            catch
            {
                try
                {
                    // Tries to save the tamper flag. If the files are unreadable, this throws
                    // again and the exception is swallowed, so the call still returns a failure.
                    MarkTampered(productId);
                }
                catch
                {
                }

                return CreateFailure("The activation details have been modified. Please activate the product again.");
            }
        }

        /// <summary>
        /// Overwrites any saved state, including a set tamper flag, with fresh baselines and a new
        /// installation id. An existing MAC key file is reused.
        /// </summary>
        public static void Reset(string productId)
        {
            if (string.IsNullOrWhiteSpace(productId))
                return;

            SaveState(productId, CreateFreshState(DateTimeOffset.UtcNow));
        }

        private static ProtectedClockState CreateFreshState(DateTimeOffset currentUtc)
        {
            return new ProtectedClockState
            {
                LastSeenUtc = currentUtc,
                MaxSeenUtc = currentUtc,
                TamperFlag = false,
                InstallationId = Guid.NewGuid().ToString("N")
            };
        }

        private static MachineClockValidationResult CreateSuccess()
        {
            return new MachineClockValidationResult
            {
                Status = MachineClockValidationStatus.Valid,
                Message = string.Empty,
                TamperDetected = false
            };
        }

        private static MachineClockValidationResult CreateFailure(string message)
        {
            return new MachineClockValidationResult
            {
                Status = MachineClockValidationStatus.ReactivationRequired,
                Message = message,
                TamperDetected = true
            };
        }

        /// <summary>
        /// Recovery requires the clock to be no more than five minutes behind the highest recorded
        /// time, the inverse of the MaxSeenUtc rollback check.
        /// </summary>
        private static bool CanRecoverFromTamper(ProtectedClockState state, DateTimeOffset currentUtc)
        {
            return currentUtc >= state.MaxSeenUtc.Subtract(RollbackTolerance);
        }

        /// <summary>
        /// When no state exists, a fresh state is created only to carry the flag, so the next check
        /// fails instead of starting over.
        /// </summary>
        private static void MarkTampered(string productId)
        {
            var state = LoadState(productId) ?? CreateFreshState(DateTimeOffset.UtcNow);
            state.TamperFlag = true;
            SaveState(productId, state);
        }

        /// <summary>
        /// Returns null only when both files are absent. One file without the other, failed
        /// decryption, null JSON, a missing field or a MAC mismatch all throw.
        /// </summary>
        private static ProtectedClockState LoadState(string productId)
        {
            var statePath = GetStatePath(productId);
            var keyPath = GetKeyPath(productId);

            if (!File.Exists(statePath) && !File.Exists(keyPath))
                return null;

            if (!File.Exists(statePath) || !File.Exists(keyPath))
                throw new InvalidOperationException("Clock state is incomplete.");

            var encryptedBytes = File.ReadAllBytes(statePath);
            var jsonBytes = ProtectedData.Unprotect(encryptedBytes, StateEntropy, DataProtectionScope.CurrentUser);
            var state = JsonConvert.DeserializeObject<ProtectedClockState>(Encoding.UTF8.GetString(jsonBytes));
            if (state == null)
                throw new InvalidOperationException("Clock state is invalid.");

            ValidateState(state, requireMac: true);

            // The MAC is recomputed from the decrypted fields and compared with the stored one, so
            // a field cannot be changed without the key.
            var expectedMac = ComputeMac(state, LoadMacKey(productId));
            if (!FixedTimeEquals(expectedMac, state.StateMac))
                throw new InvalidOperationException("Clock state MAC validation failed.");

            return state;
        }

        /// <summary>
        /// Writes to a temporary file first and then replaces the state file, so a failure while
        /// writing leaves the previous state file untouched.
        /// </summary>
        private static void SaveState(string productId, ProtectedClockState state)
        {
            // Required fields are checked before signing and again after, so a state without a MAC
            // is never written.
            ValidateState(state, requireMac: false);

            // Creates the key on first save. LoadState needs this same key later, so deleting only
            // the key file makes the next load throw.
            var macKey = LoadOrCreateMacKey(productId);
            state.StateMac = ComputeMac(state, macKey);
            ValidateState(state, requireMac: true);

            var statePath = GetStatePath(productId);
            var tempPath = statePath + ".tmp";
            var json = JsonConvert.SerializeObject(state, Formatting.None);
            var jsonBytes = Encoding.UTF8.GetBytes(json);
            var protectedBytes = ProtectedData.Protect(jsonBytes, StateEntropy, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(tempPath, protectedBytes);
            SetHidden(tempPath);

            if (File.Exists(statePath))
                File.Delete(statePath);

            File.Move(tempPath, statePath);
            SetHidden(statePath);
        }

        /// <summary>
        /// Throws when either timestamp is the default value or the installation id is blank. The
        /// MAC is only required once SaveState has computed it.
        /// </summary>
        private static void ValidateState(ProtectedClockState state, bool requireMac = true)
        {
            if (state == null)
                throw new ArgumentNullException("state");

            if (state.LastSeenUtc == default(DateTimeOffset))
                throw new InvalidOperationException("last_seen_utc is required.");
            if (state.MaxSeenUtc == default(DateTimeOffset))
                throw new InvalidOperationException("max_seen_utc is required.");
            if (string.IsNullOrWhiteSpace(state.InstallationId))
                throw new InvalidOperationException("installation_id is required.");
            if (requireMac && string.IsNullOrWhiteSpace(state.StateMac))
                throw new InvalidOperationException("state_mac is required.");
        }

        /// <summary>
        /// Signs a fixed text form of the fields rather than the JSON. Times are converted to UTC
        /// and written in round-trip format, the flag as lowercase true or false, one field per
        /// line. Equal values therefore give the same Base64 HMAC-SHA256 regardless of offset or
        /// JSON layout.
        /// </summary>
        private static string ComputeMac(ProtectedClockState state, byte[] macKey)
        {
            using (var hmac = new HMACSHA256(macKey))
            {
                var canonical = "last_seen_utc=" + state.LastSeenUtc.UtcDateTime.ToString("O") + "\n" +
                                "max_seen_utc=" + state.MaxSeenUtc.UtcDateTime.ToString("O") + "\n" +
                                "tamper_flag=" + state.TamperFlag.ToString().ToLowerInvariant() + "\n" +
                                "installation_id=" + state.InstallationId;

                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Returns the stored key when its file exists. Otherwise it generates 32 random bytes,
        /// saves them DPAPI-encrypted for the current user and returns the plain key.
        /// </summary>
        private static byte[] LoadOrCreateMacKey(string productId)
        {
            var keyPath = GetKeyPath(productId);
            if (File.Exists(keyPath))
                return LoadMacKey(productId);

            var macKey = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(macKey);
            }

            var encryptedKey = ProtectedData.Protect(macKey, MacEntropy, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(keyPath, encryptedKey);
            SetHidden(keyPath);
            return macKey;
        }

        private static byte[] LoadMacKey(string productId)
        {
            var encryptedKey = File.ReadAllBytes(GetKeyPath(productId));
            return ProtectedData.Unprotect(encryptedKey, MacEntropy, DataProtectionScope.CurrentUser);
        }

        private static string GetStatePath(string productId)
        {
            return Path.Combine(GetRootDirectory(productId), "clock-state.bin");
        }

        private static string GetKeyPath(string productId)
        {
            return Path.Combine(GetRootDirectory(productId), "clock-state.key");
        }

        /// <summary>
        /// Builds the per-product folder under local application data and creates it if needed, so
        /// every path getter also touches the disk.
        /// </summary>
        private static string GetRootDirectory(string productId)
        {
            var root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrinoVex",
                "Startup",
                SanitizePath(productId),
                "licensing");

            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>
        /// Replaces each character not allowed in a file name with an underscore, so a product id
        /// a/b becomes the folder name a_b.
        /// </summary>
        private static string SanitizePath(string value)
        {
            var builder = new StringBuilder(value.Length);
            var invalidChars = Path.GetInvalidFileNameChars();

            foreach (var item in value)
            {
                builder.Append(Array.IndexOf(invalidChars, item) >= 0 ? '_' : item);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds the Hidden attribute only when it is missing and keeps all other attributes.
        /// </summary>
        private static void SetHidden(string path)
        {
            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                File.SetAttributes(path, attributes | FileAttributes.Hidden);
        }

        /// <summary>
        /// Every byte is compared whatever the position of the first difference, so timing does not
        /// reveal how many leading bytes match. A null input or a length mismatch returns false
        /// early.
        /// </summary>
        private static bool FixedTimeEquals(string left, string right)
        {
            if (left == null || right == null)
                return false;

            var leftBytes = Encoding.UTF8.GetBytes(left);
            var rightBytes = Encoding.UTF8.GetBytes(right);
            if (leftBytes.Length != rightBytes.Length)
                return false;

            var diff = 0;
            for (int i = 0; i < leftBytes.Length; i++)
            {
                diff |= leftBytes[i] ^ rightBytes[i];
            }

            return diff == 0;
        }

        /// <summary>
        /// Serialized to JSON under these snake_case names. StateMac covers the other four fields,
        /// so a new field is unsigned unless ComputeMac includes it.
        /// </summary>
        private sealed class ProtectedClockState
        {
            [JsonProperty("last_seen_utc")]
            public DateTimeOffset LastSeenUtc { get; set; }

            [JsonProperty("max_seen_utc")]
            public DateTimeOffset MaxSeenUtc { get; set; }

            [JsonProperty("tamper_flag")]
            public bool TamperFlag { get; set; }

            [JsonProperty("installation_id")]
            public string InstallationId { get; set; }

            [JsonProperty("state_mac")]
            public string StateMac { get; set; }
        }
    }
}
