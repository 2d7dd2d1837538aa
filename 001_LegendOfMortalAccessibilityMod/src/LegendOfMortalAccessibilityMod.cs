/*
 * Decides whether this machine holds a valid signed verification file for the mod. A machine
 * identity comes from the Windows MachineGuid and the machine name, hashed with SHA-256 into up to
 * three candidate fingerprints, and the current machine's result is cached in static fields. A
 * request text carries the first fingerprint, RSA-encrypted with the embedded public key. A
 * matching verification file holds a purpose-salted hash of one fingerprint plus an RSA signature
 * over a payload built from that same hash. Validation locates the file under BepInEx/plugins,
 * tries each candidate in order and accepts the first whose hash and signature both verify, while
 * a small policy class decides when to repeat the check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// All members are static, and the only mutable state is the pair of cache fields, which are
    /// filled on the first call to BuildCurrentMachineFingerprints.
    /// </summary>
    internal static class VerificationGate
    {
        /// <summary>
        /// Name searched for by FindVerificationFileInGameRoot and quoted in the request text's
        /// instruction line.
        /// </summary>
        public const string VerificationFileName = "LegendOfMortalAccessibilityMod.verify";
        public const string RequestFileName = "LegendOfMortalAccessibilityMod.request.txt";
        public const string StatusFileName = "LegendOfMortalAccessibilityVerification.state";
        public const string VerifiedState = "verified";
        public const string UnverifiedState = "unverified";

        /// <summary>
        /// Headers must equal the trimmed first line exactly, case included; the purpose strings
        /// are prefixed to hashed or signed material, so a fingerprint hash or signature payload
        /// differs from a bare hash of the fingerprint.
        /// </summary>
        private const string RequestHeader = "LegendOfMortalAccessibilityMod Verification Request v2";
        private const string VerificationHeader = "LegendOfMortalAccessibilityMod Verification v2";
        private const string SignaturePurpose = "LegendOfMortalAccessibilityMod.verify.v2";
        private const string FingerprintHashPurpose = "LegendOfMortalAccessibilityMod.fingerprint-hash.v2";
        /// <summary>
        /// RSA public key in XML form, used both to encrypt request fingerprints and to verify
        /// verification-file signatures, so only the matching private key can read requests or
        /// produce accepted signatures.
        /// </summary>
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>yt62n3JYUwt7z9DRHCrofKhRPFhLIOzdyxNcN4VrgvJrSfRBTEPYcP7HLLtaeB92DQxBLMxSKMi8Oa734ONPWx3A/tudraxgE9X3DOVbe5IgQ00dqz6YsI/LDWZz7wCK/ZW/36r48aLODdB+Bc8FVXMSaVvrcqKljl+1GDVnbU+y+o39vdS87qWWUQvpS08sJGsE3TDz17WOOGIT2YALwzm0F7yCs99DDtTJdNtJuOAGRY8M2grX3XbEZ+N/LxyB/V/fHzvcfer4t+28FwzaXKE1XyFgnyYybzYFm1yXFhcE9NJJeMJiHB3AIvRj4tXZBxX9zc84HNDMlj2vxCbrTQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Once set, later calls return copies of these values instead of querying the registry or
        /// reg.exe again; nothing in this class clears them.
        /// </summary>
        private static string[] _cachedCurrentFingerprints;
        private static string _cachedCurrentDiagnostic;

        /// <summary>
        /// Each part is trimmed and upper-cased, with null or whitespace becoming empty, then
        /// labelled, joined by a newline and SHA-256 hashed to 64 uppercase hex chars; for example
        /// " abc " and "pc" hash the text "machine-guid=ABC\nmachine-name=PC". Empty parts keep
        /// their label, so even two missing parts yield a 64-char hash.
        /// </summary>
        public static string BuildMachineFingerprint(string machineGuid, string machineName)
        {
            string material = "machine-guid=" + NormalizeMachinePart(machineGuid) + "\nmachine-name=" + NormalizeMachinePart(machineName);
            return ToHex(Sha256(Encoding.UTF8.GetBytes(material)));
        }

        /// <summary>
        /// Order matters, since validation reports plain "ok" only for index 0: the guid-only
        /// fingerprint comes first, then guid plus name, then name only. With an empty machine name
        /// the first two hash identical text and are deduplicated, leaving two entries; with no
        /// guid only the name-only fingerprint is returned.
        /// </summary>
        public static string[] BuildMachineFingerprintCandidates(string machineGuid, string machineName)
        {
            if (Clean(machineGuid).Length == 0)
            {
                return new[] { BuildMachineFingerprint(string.Empty, machineName) };
            }

            List<string> candidates = new List<string>();
            AddFingerprintCandidate(candidates, BuildMachineFingerprint(machineGuid, string.Empty));
            AddFingerprintCandidate(candidates, BuildMachineFingerprint(machineGuid, machineName));
            string legacyFingerprint = BuildMachineFingerprint(string.Empty, machineName);
            AddFingerprintCandidate(candidates, legacyFingerprint);
            return candidates.ToArray();
        }

        /// <summary>
        /// Returns the first candidate, which is the guid-only fingerprint whenever a MachineGuid
        /// was found.
        /// </summary>
        public static string BuildCurrentMachineFingerprint(out string diagnostic)
        {
            string[] fingerprints = BuildCurrentMachineFingerprints(out diagnostic);
            return fingerprints.Length > 0 ? fingerprints[0] : string.Empty;
        }

        /// <summary>
        /// Reads the guid through the fallback chain, builds the candidates, and writes a
        /// diagnostic that shows only presence, the lookup source, an 8-char hash of the machine
        /// name and 12-char prefixes of each candidate's fingerprint hash. The raw guid and
        /// fingerprints never appear in it. Callers always get a fresh array, so changing it cannot
        /// alter the cache.
        /// </summary>
        public static string[] BuildCurrentMachineFingerprints(out string diagnostic)
        {
            if (_cachedCurrentFingerprints != null)
            {
                diagnostic = _cachedCurrentDiagnostic;
                return CopyFingerprints(_cachedCurrentFingerprints);
            }

            string source;
            string machineGuid = ReadMachineGuid(out source);
            // Guards against a null machine name so the later hashing and normalizing steps always
            // receive a string.
            string machineName = Environment.MachineName ?? string.Empty;
            string[] fingerprints = BuildMachineFingerprintCandidates(machineGuid, machineName);
            StringBuilder builder = new StringBuilder();
            builder.Append("machineGuid=");
            builder.Append(machineGuid.Length > 0 ? "present" : "missing");
            builder.Append(" machineGuidSource=");
            // An empty source means every lookup step failed, and that case is written as "none".
            builder.Append(source.Length > 0 ? source : "none");
            builder.Append(" machineNameHash=");
            builder.Append(ShortHash(machineName));
            builder.Append(" fingerprintHash=");
            // Index 0 always exists, because a computed SHA-256 hex string is never empty. Passing
            // it through BuildFingerprintHash makes the printed prefix match the start of the
            // fingerprintHash line that a verification file for this fingerprint would contain.
            builder.Append(ShortFingerprint(BuildFingerprintHash(fingerprints[0])));
            // These labels follow the candidate order; when no guid was found, the single
            // name-only fingerprint is reported under the plain fingerprintHash label.
            if (fingerprints.Length > 1)
            {
                builder.Append(" compatibilityFingerprintHash=");
                builder.Append(ShortFingerprint(BuildFingerprintHash(fingerprints[1])));
            }
            if (fingerprints.Length > 2)
            {
                builder.Append(" legacyFingerprintHash=");
                builder.Append(ShortFingerprint(BuildFingerprintHash(fingerprints[2])));
            }

            // A copy is stored so that the array handed back to this caller is separate from the
            // cached one.
            _cachedCurrentFingerprints = CopyFingerprints(fingerprints);
            _cachedCurrentDiagnostic = builder.ToString();
            diagnostic = _cachedCurrentDiagnostic;
            return CopyFingerprints(_cachedCurrentFingerprints);
        }

        /// <summary>
        /// The fingerprint is normalized and RSA-encrypted with PKCS#1 v1.5 padding, whose random
        /// padding makes the Base64 request differ on every call even for the same machine.
        /// </summary>
        public static string BuildRequestText(string fingerprint)
        {
            string normalized = NormalizeFingerprint(fingerprint);
            string encrypted = EncryptRequestFingerprint(normalized);
            return RequestHeader + Environment.NewLine
                + "request=" + encrypted + Environment.NewLine
                + "plugin=com.codex.legendofmortal.accessibility" + Environment.NewLine
                + "verification=copy this request text to generate " + VerificationFileName + Environment.NewLine;
        }

        /// <summary>
        /// Uses "\n" rather than Environment.NewLine so the signed bytes do not depend on the
        /// platform. Validation rebuilds this exact payload from the local fingerprint, so any
        /// change here makes every existing signature fail with "signature mismatch".
        /// </summary>
        public static string BuildSignaturePayload(string fingerprint)
        {
            return SignaturePurpose + "\nfingerprintHash=" + BuildFingerprintHash(fingerprint) + "\n";
        }

        /// <summary>
        /// Writes only the salted fingerprint hash, never the raw fingerprint; the
        /// Environment.NewLine separators are accepted because the reader converts CRLF and CR to
        /// LF.
        /// </summary>
        public static string BuildVerificationText(string fingerprint, string signatureBase64)
        {
            return VerificationHeader + Environment.NewLine
                + "fingerprintHash=" + BuildFingerprintHash(fingerprint) + Environment.NewLine
                + "signature=" + Clean(signatureBase64) + Environment.NewLine;
        }

        /// <summary>
        /// Checks, in order, for empty text, the exact request header, a non-empty request= value,
        /// and whether that value decodes as Base64. cipherText is returned only on success and is
        /// cleared otherwise.
        /// </summary>
        public static bool TryExtractEncryptedRequest(string requestText, out string cipherText, out string reason)
        {
            cipherText = string.Empty;
            reason = string.Empty;
            string normalized = CleanMultiline(requestText);
            if (normalized.Length == 0)
            {
                reason = "empty request";
                return false;
            }

            string header = FirstLine(normalized);
            if (!string.Equals(header, RequestHeader, StringComparison.Ordinal))
            {
                reason = "request header mismatch";
                return false;
            }

            cipherText = Clean(GetValue(normalized, "request"));
            if (cipherText.Length == 0)
            {
                reason = "request missing";
                return false;
            }

            try
            {
                // The decoded bytes are discarded, because this step checks only the format and
                // does not decrypt anything.
                Convert.FromBase64String(cipherText);
            }
            catch
            {
                cipherText = string.Empty;
                reason = "request invalid";
                return false;
            }

            reason = "ok";
            return true;
        }

        public static bool TryValidateVerificationFile(string verificationPath, string fingerprint, out string reason)
        {
            string matchedFingerprint;
            return TryValidateVerificationFile(verificationPath, new[] { fingerprint }, out reason, out matchedFingerprint);
        }

        public static bool TryValidateVerificationFile(
            string verificationPath,
            string[] fingerprints,
            out string reason)
        {
            string matchedFingerprint;
            return TryValidateVerificationFile(verificationPath, fingerprints, out reason, out matchedFingerprint);
        }

        /// <summary>
        /// A missing path or file and any read exception end here with a reason, and the exception
        /// message is included in that reason. Otherwise the UTF-8 text is validated against the
        /// fingerprint list.
        /// </summary>
        public static bool TryValidateVerificationFile(
            string verificationPath,
            string[] fingerprints,
            out string reason,
            out string matchedFingerprint)
        {
            string verificationText;
            if (string.IsNullOrEmpty(verificationPath) || !File.Exists(verificationPath))
            {
                reason = "verification file missing";
                matchedFingerprint = string.Empty;
                return false;
            }

            try
            {
                verificationText = File.ReadAllText(verificationPath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                reason = "verification file read failed: " + ex.Message;
                matchedFingerprint = string.Empty;
                return false;
            }

            return TryValidateVerificationText(verificationText, fingerprints, out reason, out matchedFingerprint);
        }

        /// <summary>
        /// Looks first for the file directly in BepInEx/plugins, then in each immediate
        /// subdirectory, without going deeper. The first hit wins, and the directory listing order
        /// decides which file wins among several. An empty root, no match or an IO error all yield
        /// an empty string.
        /// </summary>
        public static string FindVerificationFileInGameRoot(string gameRoot)
        {
            string root = Clean(gameRoot);
            if (root.Length == 0)
            {
                return string.Empty;
            }

            string pluginsRoot = Path.Combine(root, "BepInEx", "plugins");
            string directPath = Path.Combine(pluginsRoot, VerificationFileName);
            if (File.Exists(directPath))
            {
                return directPath;
            }

            try
            {
                if (!Directory.Exists(pluginsRoot))
                {
                    return string.Empty;
                }

                string[] pluginDirectories = Directory.GetDirectories(pluginsRoot);
                for (int i = 0; i < pluginDirectories.Length; i++)
                {
                    string candidatePath = Path.Combine(pluginDirectories[i], VerificationFileName);
                    if (File.Exists(candidatePath))
                    {
                        return candidatePath;
                    }
                }
            }
            catch
            {
                return string.Empty;
            }

            return string.Empty;
        }

        public static bool TryValidateVerificationText(string verificationText, string fingerprint, out string reason)
        {
            string matchedFingerprint;
            return TryValidateVerificationText(verificationText, new[] { fingerprint }, out reason, out matchedFingerprint);
        }

        /// <summary>
        /// Candidates that normalize to empty are skipped. A match at index 0 keeps the
        /// single-check reason "ok", while a match at a later index reports "ok legacy". On
        /// failure, any reason other than "fingerprint mismatch" replaces the stored one, so the
        /// last such reason wins. A mismatch is kept only if nothing else was recorded, and if
        /// every candidate was empty the result is "fingerprint missing".
        /// </summary>
        public static bool TryValidateVerificationText(
            string verificationText,
            string[] fingerprints,
            out string reason,
            out string matchedFingerprint)
        {
            matchedFingerprint = string.Empty;
            if (fingerprints == null || fingerprints.Length == 0)
            {
                reason = "fingerprint missing";
                return false;
            }

            string firstReason = string.Empty;
            for (int i = 0; i < fingerprints.Length; i++)
            {
                string normalizedFingerprint = NormalizeFingerprint(fingerprints[i]);
                if (normalizedFingerprint.Length == 0)
                {
                    continue;
                }

                string candidateReason;
                if (TryValidateVerificationTextSingle(verificationText, normalizedFingerprint, out candidateReason))
                {
                    reason = i == 0 ? candidateReason : "ok legacy";
                    matchedFingerprint = normalizedFingerprint;
                    return true;
                }

                if (!string.Equals(candidateReason, "fingerprint mismatch", StringComparison.OrdinalIgnoreCase))
                {
                    firstReason = candidateReason;
                }
                else if (firstReason.Length == 0)
                {
                    firstReason = candidateReason;
                }
            }

            reason = firstReason.Length > 0 ? firstReason : "fingerprint missing";
            return false;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: non-empty text, exact header, a
        /// well-formed hash, hash equality, signature presence, Base64 decoding, and RSA
        /// verification. Null text becomes empty and yields "empty verification".
        /// </summary>
        private static bool TryValidateVerificationTextSingle(string verificationText, string fingerprint, out string reason)
        {
            string normalized = CleanMultiline(verificationText);
            if (normalized.Length == 0)
            {
                reason = "empty verification";
                return false;
            }

            string header = FirstLine(normalized);
            if (!string.Equals(header, VerificationHeader, StringComparison.Ordinal))
            {
                reason = "verification header mismatch";
                return false;
            }

            // The value is upper-cased before IsFingerprint, so a lowercase hex hash in the file
            // is still accepted.
            string fileFingerprint = NormalizeFingerprint(GetValue(normalized, "fingerprintHash"));
            if (!IsFingerprint(fileFingerprint))
            {
                reason = "fingerprint hash missing";
                return false;
            }

            // The hash is recomputed from the local fingerprint and compared ignoring case, which
            // ties the file to this machine before any signature work is done.
            string expectedFingerprintHash = BuildFingerprintHash(fingerprint);
            if (!string.Equals(fileFingerprint, expectedFingerprintHash, StringComparison.OrdinalIgnoreCase))
            {
                reason = "fingerprint mismatch";
                return false;
            }

            string signature = Clean(GetValue(normalized, "signature"));
            if (signature.Length == 0)
            {
                reason = "signature missing";
                return false;
            }

            byte[] signatureBytes;
            try
            {
                signatureBytes = Convert.FromBase64String(signature);
            }
            catch
            {
                reason = "signature invalid";
                return false;
            }

            try
            {
                // The payload is rebuilt from the local fingerprint rather than read from the
                // file, so the signature must cover exactly this machine's hash. It is checked as
                // RSA PKCS#1 v1.5 over SHA-256.
                byte[] payloadBytes = Encoding.UTF8.GetBytes(BuildSignaturePayload(fingerprint));
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    if (!rsa.VerifyData(payloadBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes))
                    {
                        reason = "signature mismatch";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                reason = "signature verify failed: " + ex.Message;
                return false;
            }

            reason = "ok";
            return true;
        }

        /// <summary>
        /// Returns the first 12 chars of the normalized value, or the whole value when it is
        /// shorter; null becomes an empty string.
        /// </summary>
        public static string ShortFingerprint(string fingerprint)
        {
            string normalized = NormalizeFingerprint(fingerprint);
            return normalized.Length > 12 ? normalized.Substring(0, 12) : normalized;
        }

        /// <summary>
        /// Because the input is normalized first, differences in case or surrounding whitespace in
        /// the fingerprint do not change the resulting hash.
        /// </summary>
        public static string BuildFingerprintHash(string fingerprint)
        {
            string normalized = NormalizeFingerprint(fingerprint);
            string material = FingerprintHashPurpose + "\nfingerprint=" + normalized + "\n";
            return ToHex(Sha256(Encoding.UTF8.GetBytes(material)));
        }

        /// <summary>
        /// These argument lines query the 64-bit registry view, then the 32-bit view, then the
        /// default view; ReadMachineGuidWithRegExe tries them in that order for each path.
        /// </summary>
        internal static string[] BuildMachineGuidRegExeArguments()
        {
            return new[]
            {
                "query HKLM\\SOFTWARE\\Microsoft\\Cryptography /v MachineGuid /reg:64",
                "query HKLM\\SOFTWARE\\Microsoft\\Cryptography /v MachineGuid /reg:32",
                "query HKLM\\SOFTWARE\\Microsoft\\Cryptography /v MachineGuid"
            };
        }

        private static string EncryptRequestFingerprint(string fingerprint)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(NormalizeFingerprint(fingerprint));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml);
                return Convert.ToBase64String(rsa.Encrypt(bytes, false));
            }
        }

        /// <summary>
        /// Four steps are tried in order: Registry.GetValue on the default view, the explicit
        /// 64-bit view, the explicit 32-bit view, and finally reg.exe. The source label names the
        /// step that succeeded and stays empty if all of them fail. Exceptions in the first step
        /// are swallowed so the next step still runs.
        /// </summary>
        private static string ReadMachineGuid(out string source)
        {
            source = string.Empty;
            string value;
            try
            {
                object registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null);
                value = registryValue != null ? Clean(registryValue.ToString()) : string.Empty;
                if (value.Length > 0)
                {
                    source = "registry";
                    return value;
                }
            }
            catch
            {
            }

            value = ReadMachineGuidFromRegistryView(RegistryView.Registry64);
            if (value.Length > 0)
            {
                source = "registry64";
                return value;
            }

            value = ReadMachineGuidFromRegistryView(RegistryView.Registry32);
            if (value.Length > 0)
            {
                source = "registry32";
                return value;
            }

            value = ReadMachineGuidWithRegExe();
            if (value.Length > 0)
            {
                source = "reg.exe";
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Opens the key read-only. A missing key, a missing value or any exception all come back
        /// as an empty string, which lets the caller move on to the next step.
        /// </summary>
        private static string ReadMachineGuidFromRegistryView(RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
                {
                    object registryValue = key != null ? key.GetValue("MachineGuid") : null;
                    return registryValue != null ? Clean(registryValue.ToString()) : string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Tries every path with every argument line, stopping at the first non-empty value. That
        /// is up to nine process launches, or three when the Windows directory is unknown.
        /// </summary>
        private static string ReadMachineGuidWithRegExe()
        {
            string[] regExePaths = BuildRegExePaths();
            string[] arguments = BuildMachineGuidRegExeArguments();
            for (int pathIndex = 0; pathIndex < regExePaths.Length; pathIndex++)
            {
                for (int argIndex = 0; argIndex < arguments.Length; argIndex++)
                {
                    string value = ReadMachineGuidWithRegExe(regExePaths[pathIndex], arguments[argIndex]);
                    if (value.Length > 0)
                    {
                        return value;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Sysnative comes first because, on 64-bit Windows, a 32-bit process reaches the native
        /// System32 only through that alias. The bare "reg.exe" is left for the process launcher to
        /// resolve.
        /// </summary>
        private static string[] BuildRegExePaths()
        {
            string windowsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (windowsDirectory.Length == 0)
            {
                windowsDirectory = Environment.GetEnvironmentVariable("WINDIR") ?? string.Empty;
            }

            if (windowsDirectory.Length == 0)
            {
                return new[] { "reg.exe" };
            }

            return new[]
            {
                Path.Combine(windowsDirectory, "Sysnative", "reg.exe"),
                Path.Combine(windowsDirectory, "System32", "reg.exe"),
                "reg.exe"
            };
        }

        /// <summary>
        /// Runs reg.exe hidden with redirected output and waits 1500 ms; on timeout it tries to
        /// kill the process. A timeout, a non-zero exit code, a failed start or any exception
        /// yields an empty string.
        /// </summary>
        private static string ReadMachineGuidWithRegExe(string fileName, string arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = fileName;
                startInfo.Arguments = arguments;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return string.Empty;
                    }

                    if (!process.WaitForExit(1500))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch
                        {
                        }
                        return string.Empty;
                    }

                    if (process.ExitCode != 0)
                    {
                        return string.Empty;
                    }

                    string output = process.StandardOutput.ReadToEnd();
                    return ParseRegMachineGuidOutput(output);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Line endings are normalized, then the first line that contains MachineGuid and has at
        /// least three whitespace-separated tokens supplies its last token. For example,
        /// "MachineGuid REG_SZ &lt;value&gt;" splits into name, type and value, and the value is
        /// returned.
        /// </summary>
        private static string ParseRegMachineGuidOutput(string output)
        {
            string[] lines = (output ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = Clean(lines[i]);
                if (line.IndexOf("MachineGuid", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 3)
                {
                    return Clean(tokens[tokens.Length - 1]);
                }
            }

            return string.Empty;
        }

        private static string NormalizeMachinePart(string value)
        {
            return Clean(value).ToUpperInvariant();
        }

        private static string NormalizeFingerprint(string fingerprint)
        {
            return Clean(fingerprint).ToUpperInvariant();
        }

        /// <summary>
        /// Accepts exactly 64 chars of 0-9 and uppercase A-F only, so input must already be
        /// upper-cased; this matches the length and form that ToHex produces for a SHA-256 digest.
        /// </summary>
        private static bool IsFingerprint(string value)
        {
            if (value.Length != 64)
            {
                return false;
            }

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                bool valid = (c >= '0' && c <= '9') ||
                    (c >= 'A' && c <= 'F');
                if (!valid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the rest of the first trimmed line that starts with "key=", ignoring case, so
        /// "Signature=abc" matches the key "signature". Callers trim the result again, and a
        /// missing key gives an empty string.
        /// </summary>
        private static string GetValue(string text, string key)
        {
            string[] lines = text.Split('\n');
            string prefix = key + "=";
            for (int i = 0; i < lines.Length; i++)
            {
                string line = Clean(lines[i]);
                if (line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(prefix.Length);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Expects text already normalized to "\n" line endings. When there is no newline, the
        /// whole text is treated as the first line.
        /// </summary>
        private static string FirstLine(string text)
        {
            int newline = text.IndexOf('\n');
            string line = newline < 0 ? text : text.Substring(0, newline);
            return Clean(line);
        }

        private static byte[] Sha256(byte[] bytes)
        {
            using (SHA256 sha = new SHA256Managed())
            {
                return sha.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Hashes the raw value without trimming or upper-casing it and keeps only 8 hex chars;
        /// null or whitespace-only input gives "missing".
        /// </summary>
        private static string ShortHash(string value)
        {
            if (Clean(value).Length == 0)
            {
                return "missing";
            }

            return ToHex(Sha256(Encoding.UTF8.GetBytes(value))).Substring(0, 8);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so a 32-byte digest becomes the 64-char
        /// form that IsFingerprint expects.
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts CRLF and lone CR to LF before trimming, so later splitting on '\n' sees every
        /// line; null or whitespace-only input becomes empty.
        /// </summary>
        private static string CleanMultiline(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Replace("\r\n", "\n").Replace('\r', '\n').Trim();
        }

        private static string Clean(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }

        private static string[] CopyFingerprints(string[] fingerprints)
        {
            string[] copy = new string[fingerprints.Length];
            Array.Copy(fingerprints, copy, fingerprints.Length);
            return copy;
        }

        /// <summary>
        /// Skips empty values and values already present, ignoring case, and otherwise appends, so
        /// the first-seen order of candidates is kept.
        /// </summary>
        private static void AddFingerprintCandidate(List<string> candidates, string fingerprint)
        {
            string normalized = NormalizeFingerprint(fingerprint);
            if (normalized.Length == 0)
            {
                return;
            }

            for (int i = 0; i < candidates.Count; i++)
            {
                if (string.Equals(candidates[i], normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            candidates.Add(normalized);
        }
    }

    /// <summary>
    /// Stateless rule for whether a runtime check should run again, driven by the caller's last
    /// result and timestamps.
    /// </summary>
    internal static class VerificationCheckPolicy
    {
        /// <summary>
        /// A first check always runs, and once verified the check never runs again. Otherwise it
        /// repeats when probeTicks have elapsed: with lastCheckTicks 1000 and probeTicks 500, a
        /// nowTicks of 1400 gives 400 and false, while 1500 gives true.
        /// </summary>
        public static bool ShouldRunRuntimeVerificationProbe(
            bool hasChecked,
            bool verified,
            long nowTicks,
            long lastCheckTicks,
            long probeTicks)
        {
            if (!hasChecked)
            {
                return true;
            }

            if (verified)
            {
                return false;
            }

            return nowTicks - lastCheckTicks >= probeTicks;
        }
    }
}
