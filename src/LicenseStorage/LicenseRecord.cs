/*
 * Keeps the state of one license: flags and counters exposed through get/set pairs, three license
 * levels, settings, and the stored data held in currentData. Stored data lives in three places: a
 * registry value, a file beside the assembly, and a file under the common application data folder.
 * ReadNewestData reads every place it can, keeps the copy with the highest rz, and falls back to
 * an empty record; SaveStoredKey writes the updated copy to all three. Load and save both call jv
 * under LicenseKeyProvider.hs, and every storage exception is swallowed.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Licensing;

namespace LicenseStorage
{
    internal class LicenseRecord
    {
        private DateTime lastChecked;
        private bool isRegistered;
        private bool isTrialExpired;
        private int trialDaysLeft;
        private int launchCount;
        private int usageCount;
        private int daysUsed;
        private int graceDays;
        private bool isOffline;
        private bool isBlocked;
        private int retryCount;
        private bool isExpired;
        private int maxUsers;
        private int userCount;
        private int revision;
        private bool isUpgradable;
        private bool isLocked;
        private bool isValidated;
        private string licenseKey;
        private SortedList pendingItems;
        /// <summary>
        /// MessageDialogs sets these three together: all to Checked after a status query, and all
        /// to Registered after a successful key validation.
        /// </summary>
        private l.LicenseLevel primaryLevel;
        private l.LicenseLevel secondaryLevel;
        private l.LicenseLevel tertiaryLevel;
        private e.LicenseSettings settings;
        private bool isSynced;
        private string machineId;
        private bool isPending;
        private bool isConfirmed;
        private bool isRevoked;
        private bool isDemo;
        private bool isSupported;
        private bool isAnonymous;
        private bool isTransferable;
        /// <summary>
        /// GetMiscConfigParams hands its sb string to LicenseKeyProvider.Fields; while this is
        /// null, Fields receives null.
        /// </summary>
        internal LicenseKeyProvider.LicenseData currentData;

        /// <summary>
        /// lastChecked starts at the construction time, and pendingItems starts empty, so callers
        /// can add entries without a null check.
        /// </summary>
        internal LicenseRecord()
        {
            lastChecked = DateTime.Now;
            licenseKey = LicenseKeyProvider.LicenseConstants.qx;
            pendingItems = new SortedList();
            machineId = d.StringHelper.ew(13894);
        }

        public l.LicenseLevel GetPrimaryLevel() { return primaryLevel; }
        public void SetPrimaryLevel(l.LicenseLevel value) { primaryLevel = value; }
        public l.LicenseLevel GetSecondaryLevel() { return secondaryLevel; }
        public void SetSecondaryLevel(l.LicenseLevel value) { secondaryLevel = value; }
        public l.LicenseLevel GetTertiaryLevel() { return tertiaryLevel; }
        public void SetTertiaryLevel(l.LicenseLevel value) { tertiaryLevel = value; }
        public e.LicenseSettings GetSettings() { return settings; }
        public void SetSettings(e.LicenseSettings value) { settings = value; }
        public bool GetIsSynced() { return isSynced; }
        public void SetIsSynced(bool value) { isSynced = value; }
        public string GetMachineId() { return machineId; }
        public void SetMachineId(string value) { machineId = value; }
        public DateTime GetLastChecked() { return lastChecked; }
        public void SetLastChecked(DateTime value) { lastChecked = value; }
        public bool GetIsRegistered() { return isRegistered; }
        public void SetIsRegistered(bool value) { isRegistered = value; }
        public bool GetIsTrialExpired() { return isTrialExpired; }
        public void SetIsTrialExpired(bool value) { isTrialExpired = value; }
        public int GetTrialDaysLeft() { return trialDaysLeft; }
        public void SetTrialDaysLeft(int value) { trialDaysLeft = value; }
        public int GetLaunchCount() { return launchCount; }
        public void SetLaunchCount(int value) { launchCount = value; }
        public int GetUsageCount() { return usageCount; }
        public void SetUsageCount(int value) { usageCount = value; }
        public int GetGraceDays() { return graceDays; }
        public void SetGraceDays(int value) { graceDays = value; }
        public bool GetIsOffline() { return isOffline; }
        public void SetIsOffline(bool value) { isOffline = value; }
        public bool GetIsBlocked() { return isBlocked; }
        public void SetIsBlocked(bool value) { isBlocked = value; }
        public int GetRetryCount() { return retryCount; }
        public void SetRetryCount(int value) { retryCount = value; }
        public bool GetIsExpired() { return isExpired; }
        public void SetIsExpired(bool value) { isExpired = value; }
        public int GetMaxUsers() { return maxUsers; }
        public void SetMaxUsers(int value) { maxUsers = value; }
        public int GetUserCount() { return userCount; }
        public void SetUserCount(int value) { userCount = value; }
        public int GetRevision() { return revision; }
        public void SetRevision(int value) { revision = value; }
        public bool GetIsUpgradable() { return isUpgradable; }
        public void SetIsUpgradable(bool value) { isUpgradable = value; }
        public bool GetIsLocked() { return isLocked; }
        public void SetIsLocked(bool value) { isLocked = value; }

        /// <summary>
        /// Reads the newest stored copy from the sources named by the ids passed to ReadNewestData
        /// and returns its sb string. Any exception, whether from jv or from the read, yields an
        /// empty string, so callers cannot tell a missing key from a failed read.
        /// </summary>
        public string LoadStoredKey()
        {
            try
            {
                lock (LicenseKeyProvider.hs)
                {
                    LicenseKeyProvider.jv();
                    LicenseKeyProvider.LicenseData data = ReadNewestData(13912, 13918);
                    return data.sb;
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Loads the newest stored copy and replaces its sb with value. It then writes the
        /// serialised result (si with ie and ig) to the registry, the assembly folder and the
        /// shared file in turn. Each write has its own try block, so a failure at one place still
        /// lets the later ones run. The outer catch swallows anything else, so the method never
        /// reports failure.
        /// </summary>
        public void SaveStoredKey(string value)
        {
            try
            {
                lock (LicenseKeyProvider.hs)
                {
                    LicenseKeyProvider.jv();
                    LicenseKeyProvider.LicenseData data = ReadNewestData(13924, 13930);
                    data.sb = value;

                    try
                    {
                        string subKeyName = LicenseKeyProvider.LicenseConstants.qm + LicenseKeyProvider.ik + d.StringHelper.ew(13936);
                        // Opened read-only first just to test for the subkey. If it is missing,
                        // the subkey is created, then reopened writable for SetValue.
                        RegistryKey key = GetRegistryRoot().OpenSubKey(subKeyName, false);
                        if (key == null)
                            GetRegistryRoot().CreateSubKey(subKeyName);
                        key = GetRegistryRoot().OpenSubKey(subKeyName, true);
                        // A null here means the writable reopen failed, so only the registry copy
                        // is skipped.
                        if (key != null)
                        {
                            key.SetValue(d.StringHelper.ew(13942), data.si(LicenseKeyProvider.ie, LicenseKeyProvider.ig));
                            key.Close();
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        string assemblyPath = GetAssemblyPath();
                        // Skipped when the assembly path is empty or the file no longer exists on
                        // disk.
                        if (assemblyPath.Length > 0 && File.Exists(assemblyPath))
                            LicenseKeyProvider.jx(Path.GetDirectoryName(assemblyPath), LicenseKeyProvider.ij,
                                data.si(LicenseKeyProvider.ie, LicenseKeyProvider.ig));
                    }
                    catch
                    {
                    }

                    try
                    {
                        // FileMode.Create truncates an existing file, so after this write the
                        // shared file holds only this copy.
                        FileStream stream = new FileStream(GetSharedDataPath(), FileMode.Create, FileAccess.ReadWrite);
                        // Written as UTF-16 text, matching the Encoding.Unicode decoding that
                        // ReadNewestData applies when it reads this file back.
                        byte[] bytes = Encoding.Unicode.GetBytes(data.si(LicenseKeyProvider.ie, LicenseKeyProvider.ig));
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        public bool GetIsValidated() { return isValidated; }
        public void SetIsValidated(bool value) { isValidated = value; }
        public string GetLicenseKey() { return licenseKey; }
        public void SetLicenseKey(string value) { licenseKey = value; }
        public SortedList GetPendingItems() { return pendingItems; }
        public void SetPendingItems(SortedList value) { pendingItems = value; }
        public bool GetIsPending() { return isPending; }
        public void SetIsPending(bool value) { isPending = value; }
        public bool GetIsConfirmed() { return isConfirmed; }
        public void SetIsConfirmed(bool value) { isConfirmed = value; }
        public bool GetIsRevoked() { return isRevoked; }
        public void SetIsRevoked(bool value) { isRevoked = value; }
        public bool GetIsDemo() { return isDemo; }
        public void SetIsDemo(bool value) { isDemo = value; }
        public bool GetIsSupported() { return isSupported; }
        public void SetIsSupported(bool value) { isSupported = value; }
        public bool GetIsAnonymous() { return isAnonymous; }
        public void SetIsAnonymous(bool value) { isAnonymous = value; }
        public bool GetIsTransferable() { return isTransferable; }
        public void SetIsTransferable(bool value) { isTransferable = value; }
        public int GetDaysUsed() { return daysUsed; }
        public void SetDaysUsed(int value) { daysUsed = value; }
        /// <summary>
        /// The Has methods only test whether a key is present. GetExpiryDate and GetUsers parse
        /// without checking, so a missing value makes them throw; call each only after its Has
        /// method returns true.
        /// </summary>
        public bool HasExpiryDate() { return GetMiscConfigParams().Contains("Expires"); }
        public DateTime GetExpiryDate() { return DateTime.Parse((string)GetMiscConfigParams()["Expires"]); }
        public bool HasLimitedUsers() { return GetMiscConfigParams().Contains("Users"); }
        public int GetUsers() { return int.Parse((string)GetMiscConfigParams()["Users"]); }
        /// <summary>
        /// A missing UsedUsers entry counts as 0 through the ?? fallback; a present but non-numeric
        /// value still throws FormatException.
        /// </summary>
        public int GetUsedUsers() { return int.Parse((string)GetMiscConfigParams()["UsedUsers"] ?? "0"); }
        /// <summary>
        /// Falls back to Checked when Type is missing or fails to parse. This TryParse overload is
        /// case-sensitive, so "registered" does not match Registered, while a numeric string such
        /// as "5" parses even if no member has that value.
        /// </summary>
        public l.LicenseLevel GetLicenseType() { l.LicenseLevel t; return Enum.TryParse((string)GetMiscConfigParams()["Type"], out t) ? t : l.LicenseLevel.Checked; }
        public IDictionary GetMiscConfigParams() { return LicenseKeyProvider.Fields(currentData == null ? null : currentData.sb); }

        /// <summary>
        /// Collects up to three candidates: the registry value named by valueNameId under the
        /// subkey named by subKeyId, the file ij in the assembly's folder, and the shared data
        /// file. Each source has its own try block, so an unreadable one is skipped, and each
        /// parsed candidate goes through PickNewer. Example: rz values of 3, 5 and 5 keep the
        /// assembly-folder copy, because 5 beats 3 but an equal 5 does not replace it.
        /// </summary>
        private LicenseKeyProvider.LicenseData ReadNewestData(int subKeyId, int valueNameId)
        {
            LicenseKeyProvider.LicenseData newest = null;

            try
            {
                string subKeyName = LicenseKeyProvider.LicenseConstants.qm + LicenseKeyProvider.ik + d.StringHelper.ew(subKeyId);
                RegistryKey key = GetRegistryRoot().OpenSubKey(subKeyName, false);
                if (key != null)
                {
                    LicenseKeyProvider.LicenseData candidate = new LicenseKeyProvider.LicenseData();
                    candidate.sd((string)key.GetValue(d.StringHelper.ew(valueNameId)), LicenseKeyProvider.ie, LicenseKeyProvider.ig);
                    newest = PickNewer(newest, candidate);
                }
            }
            catch
            {
            }

            try
            {
                string assemblyPath = GetAssemblyPath();
                if (assemblyPath.Length > 0 && File.Exists(assemblyPath))
                {
                    LicenseKeyProvider.LicenseData candidate = new LicenseKeyProvider.LicenseData();
                    candidate.sd(LicenseKeyProvider.jy(Path.GetDirectoryName(assemblyPath), LicenseKeyProvider.ij),
                        LicenseKeyProvider.ie, LicenseKeyProvider.ig);
                    newest = PickNewer(newest, candidate);
                }
            }
            catch
            {
            }

            try
            {
                string sharedPath = GetSharedDataPath();
                if (File.Exists(sharedPath))
                {
                    LicenseKeyProvider.LicenseData candidate = new LicenseKeyProvider.LicenseData();
                    candidate.sd(Encoding.Unicode.GetString(LicenseKeyProvider.kb(sharedPath)),
                        LicenseKeyProvider.ie, LicenseKeyProvider.ig);
                    newest = PickNewer(newest, candidate);
                }
            }
            catch
            {
            }

            // When no source could be read, an empty LicenseData is returned, so callers never
            // receive null.
            if (newest == null)
                newest = new LicenseKeyProvider.LicenseData();
            return newest;
        }

        /// <summary>
        /// Only a strictly greater rz wins, so on a tie the candidate seen first stays; a null
        /// current accepts any candidate.
        /// </summary>
        private static LicenseKeyProvider.LicenseData PickNewer(LicenseKeyProvider.LicenseData current, LicenseKeyProvider.LicenseData candidate)
        {
            if (current == null || candidate.rz > current.rz)
                return candidate;
            return current;
        }

        private static RegistryKey GetRegistryRoot()
        {
            // Uses the machine-wide hive when jm returns true and the current user's hive
            // otherwise. Load and save therefore touch the same hive only while jm keeps giving
            // the same answer.
            return LicenseKeyProvider.jm() ? Registry.LocalMachine : Registry.CurrentUser;
        }

        private string GetAssemblyPath()
        {
            // Callers test Length > 0 on this result before calling File.Exists, and treat an
            // empty path as no assembly file.
            return d.StringHelper.ey(GetType().Assembly).ToString();
        }

        private static string GetSharedDataPath()
        {
            // Joined by plain string concatenation, not Path.Combine, so any separator between the
            // folder and ij has to come from qo.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                LicenseKeyProvider.LicenseConstants.qo + LicenseKeyProvider.ij;
        }
    }
}
