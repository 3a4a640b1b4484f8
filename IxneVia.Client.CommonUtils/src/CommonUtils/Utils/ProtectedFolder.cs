using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class ProtectedFolder
    {
        /// <summary>
        /// a folder that only trusted administrators may create or change
        ///     folder: every planted entry is removed - links, and anything not owned by SYSTEM or the administrators
        /// how it works: an entry is trusted only while its owner is SYSTEM or the administrators
        /// </summary>

        // the only owners that are trusted
        private static readonly SecurityIdentifier s_System =
            new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        private static readonly SecurityIdentifier s_Administrators =
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        // read access for ordinary users
        private static readonly SecurityIdentifier s_Users =
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// the security to give a folder we create ourselves
        ///     SYSTEM and the administrators have full control, users may read and execute,
        ///     and the rules are inherited by everything created below
        /// </summary>
        public static DirectorySecurity CreateSecurity()
        {
            DirectorySecurity dirSec = new DirectorySecurity();
            // the administrators own the folder
            dirSec.SetOwner(s_Administrators);
            // cut off whatever rights the parent folder would give
            dirSec.SetAccessRuleProtection(true, false);
            dirSec.AddAccessRule(new FileSystemAccessRule(
                s_System,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            dirSec.AddAccessRule(new FileSystemAccessRule(
                s_Administrators,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            dirSec.AddAccessRule(new FileSystemAccessRule(
                s_Users,
                FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            return dirSec;
        }

        /// <summary>
        /// is this owner SYSTEM or the administrators
        ///     an owner that cannot be translated to a SID is not trusted
        /// </summary>
        public static bool IsTrustedOwner(IdentityReference owner)
        {
            // A SID owner is used as is; any other identity has to translate, and a failed
            // translation counts as untrusted.
            SecurityIdentifier sid = owner as SecurityIdentifier;
            if (sid == null && owner != null)
            {
                try
                {
                    sid = (SecurityIdentifier)owner.Translate(typeof(SecurityIdentifier));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // A null owner is never trusted.
            if (sid == null) return false;
            return sid == s_System || sid == s_Administrators;
        }

        /// <summary>
        /// makes a folder trustworthy - creates it with CreateSecurity, or re-secures it, then sweeps what it holds
        ///     a folder that cannot be re-secured is moved aside and created anew
        /// </summary>
        public static bool Ensure(string folder, Action<string> warn, out string error)
        {
            error = null;
            if (warn == null) warn = _ => { };
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folder);
                // A folder that is a link is deleted as the link only, never followed, so the
                // target's content stays untouched.
                if (dirInfo.Exists && (dirInfo.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    // a symbolic link in place of a folder would send every file we look for elsewhere
                    warn($"Removing a link in place of {folder}");
                    Directory.Delete(folder);
                    // Refresh is needed because DirectoryInfo caches Exists; without it the stale
                    // value would skip creating the folder.
                    dirInfo.Refresh();
                }
                if (!dirInfo.Exists)
                {
                    // The security is applied at creation, so there is no moment where the new
                    // folder carries the parent's inherited rights.
                    Directory.CreateDirectory(folder, CreateSecurity());
                }
                else
                {
                    try
                    {
                        // Replacing the whole security also resets the owner to the
                        // administrators, which needs the right to take ownership.
                        dirInfo.SetAccessControl(CreateSecurity());
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // cannot be re-secured - set aside, fresh folder instead
                        string aside = folder.TrimEnd('\\') + ".untrusted-" + Guid.NewGuid().ToString("N");
                        warn($"Could not re-secure {folder}, moving it to {aside}");
                        // The untrusted folder is moved, not deleted, so its content survives even
                        // when it cannot be emptied.
                        Directory.Move(folder, aside);
                        Directory.CreateDirectory(folder, CreateSecurity());
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exception type and message go into error; the folder may be half-secured
                // when this returns false.
                error = $"{ex.GetType().Name}: {ex.Message}";
                return false;
            }
            // The sweep runs only after the folder itself is secured, so nothing can be planted
            // again through the folder's own rights.
            Sweep(folder, IsTrustedOwner, warn);
            return true;
        }

        /// <summary>
        /// removes every link and every entry whose owner is not trusted from a folder
        ///     what is left is set to inherit the folder's rules
        /// </summary>
        public static void Sweep(
            string folder,
            Func<IdentityReference, bool> isTrustedOwner,
            Action<string> warn)
        {
            DirectoryInfo root = new DirectoryInfo(folder);
            Func<IdentityReference, bool> trusted = isTrustedOwner;
            Action<string> report = warn ?? (_ => { });
            // Sweep uses the caller's predicate rather than IsTrustedOwner, so a null predicate
            // throws on the first entry checked.
            SweepChildren(root, trusted, report);
        }

        /// <summary>
        /// checks each entry of a folder, descending into the subfolders that are kept
        /// </summary>
        private static void SweepChildren(
            DirectoryInfo dir,
            Func<IdentityReference, bool> isTrustedOwner,
            Action<string> warn)
        {
            FileSystemInfo[] entries;
            try
            {
                entries = dir.GetFileSystemInfos();
            }
            catch (Exception ex)
            {
                warn($"Could not list {dir.FullName} - {ex.Message}");
                return;
            }
            foreach (FileSystemInfo entry in entries)
            {
                try
                {
                    bool isDirectory = (entry.Attributes & FileAttributes.Directory) != 0;
                    // The link check comes before the owner check, so a link owned by SYSTEM is
                    // still removed.
                    if ((entry.Attributes & FileAttributes.ReparsePoint) != 0)
                    {
                        // a link hands someone else's content as ours
                        warn($"Removing link {entry.FullName}");
                        RemoveEntry(entry, isDirectory, recursive: false);
                        continue;
                    }
                    // Owner only is read, which needs less access than reading the whole security
                    // descriptor.
                    IdentityReference owner = isDirectory
                        ? ((DirectoryInfo)entry).GetAccessControl(AccessControlSections.Owner).GetOwner(typeof(SecurityIdentifier))
                        : ((FileInfo)entry).GetAccessControl(AccessControlSections.Owner).GetOwner(typeof(SecurityIdentifier));
                    if (!isTrustedOwner(owner))
                    {
                        warn($"Removing {entry.FullName}, owned by {owner}");
                        // Untrusted folders are removed with everything inside, without checking
                        // each child's owner.
                        RemoveEntry(entry, isDirectory, recursive: true);
                        continue;
                    }
                    if (isDirectory)
                    {
                        // the folder inherits its parent's rules, then the branch below is checked
                        DirectorySecurity open = new DirectorySecurity();
                        // Protection off with no preserved rules drops explicit rules, leaving
                        // only what is inherited from the secured parent.
                        open.SetAccessRuleProtection(false, false);
                        ((DirectoryInfo)entry).SetAccessControl(open);
                        // Recursion happens only into folders that were kept, after their own
                        // rules are reset.
                        SweepChildren((DirectoryInfo)entry, isTrustedOwner, warn);
                    }
                    else
                    {
                        // the file inherits the folder's rules
                        FileSecurity open = new FileSecurity();
                        open.SetAccessRuleProtection(false, false);
                        ((FileInfo)entry).SetAccessControl(open);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one entry is reported and the sweep goes on with the rest.
                    warn($"Could not secure {entry.FullName} - {ex.Message}");
                }
            }
        }

        private static void RemoveEntry(FileSystemInfo entry, bool isDirectory, bool recursive)
        {
            if (!isDirectory)
            {
                // Clearing attributes first lets a read-only or hidden file be deleted.
                entry.Attributes = FileAttributes.Normal;
                entry.Delete();
                return;
            }
            // recursing into a link would delete the link's target, which is not ours at all
            if (recursive && (entry.Attributes & FileAttributes.ReparsePoint) == 0)
            {
                foreach (FileSystemInfo child in ((DirectoryInfo)entry).GetFileSystemInfos())
                {
                    bool childIsDirectory = (child.Attributes & FileAttributes.Directory) != 0;
                    // A child link is removed without recursion, the same as the link check one
                    // level up.
                    RemoveEntry(child, childIsDirectory, (child.Attributes & FileAttributes.ReparsePoint) == 0);
                }
            }
            // Non-recursive delete; it throws if anything is left, which SweepChildren catches and
            // reports.
            Directory.Delete(entry.FullName);
        }
    }

    public static class SecurePath
    {
        private static readonly char[] k_Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        private static void AddRoot(string candidate, ref List<string> roots)
        {
            if (String.IsNullOrWhiteSpace(candidate)) return;
            try
            {
                // Separators are trimmed so roots compare equal with and without a trailing
                // backslash.
                string full = Path.GetFullPath(candidate).TrimEnd(k_Separators);
                if (!String.IsNullOrEmpty(full)) roots.Add(full);
            }
            catch { }
        }

        /// <summary>
        /// the folders the Ixnevia client installs to and runs from - never taken from a caller
        /// </summary>
        public static IReadOnlyList<string> IxneviaRoots()
        {
            List<string> roots = new List<string>();
            AddRoot(IxneviaUpdater.IxneviaInfo.IxneviaLocalApplicationData, ref roots);
            AddRoot(IxneviaUpdater.IxneviaInfo.IxneviaCommonApplicationData, ref roots);
            AddRoot(IxneviaUpdater.IxneviaInfo.IxneviaCommonProgramFilesX86, ref roots);
            // the Ixnevia folder under the 32-bit Program Files
            try
            {
                string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (!String.IsNullOrWhiteSpace(programFilesX86))
                    AddRoot(Path.Combine(programFilesX86, "Ixnevia"), ref roots);
            }
            catch { }
            return roots;
        }

        /// <summary>
        /// a path is taken only if it is rooted and, once made absolute, inside one of the roots with no link
        ///     between the root and it; what comes back is the canonical absolute path to act on
        /// </summary>
        public static bool TryResolveWithinRoots(string requested, IEnumerable<string> roots, out string canonical)
        {
            canonical = null;
            if (String.IsNullOrWhiteSpace(requested)) return false;
            // A relative path is refused, so the service's own working folder never decides where
            // a path lands.
            if (!Path.IsPathRooted(requested)) return false;
            string full;
            try { full = Path.GetFullPath(requested).TrimEnd(k_Separators); }
            catch { return false; }
            if (String.IsNullOrEmpty(full)) return false;

            foreach (string root in roots ?? Enumerable.Empty<string>())
            {
                string rootFull;
                try
                {
                    if (String.IsNullOrWhiteSpace(root)) continue;
                    rootFull = Path.GetFullPath(root).TrimEnd(k_Separators);
                }
                catch { continue; }
                if (String.IsNullOrEmpty(rootFull)) continue;
                // The first root that contains the path and has no link on the way decides; later
                // roots are not tried.
                if (!IsWithin(rootFull, full)) continue;
                if (HasReparsePointUpTo(rootFull, full)) continue;
                // The returned path is the absolute one from GetFullPath, with ".." already
                // collapsed.
                canonical = full;
                return true;
            }
            return false;
        }

        public static bool TryResolveWithinIxneviaRoots(string requested, out string canonical)
        {
            return TryResolveWithinRoots(requested, IxneviaRoots(), out canonical);
        }

        /// <summary>
        /// an absolute path starting with a drive letter, on a local fixed drive
        /// </summary>
        public static bool IsLocalFixedDrivePath(string path)
        {
            if (String.IsNullOrWhiteSpace(path) || path.Length < 3) return false;
            char drive = Char.ToUpperInvariant(path[0]);
            // Only drive-letter paths pass; UNC paths, device paths and anything shorter than
            // "C:\" are refused.
            if (drive < 'A' || drive > 'Z' || path[1] != ':' || Array.IndexOf(k_Separators, path[2]) < 0)
                return false;
            try
            {
                // A path that GetFullPath moves to another drive is refused.
                if (Char.ToUpperInvariant(Path.GetFullPath(path)[0]) != drive) return false;
                return new DriveInfo(drive.ToString()).DriveType == DriveType.Fixed;
            }
            catch { return false; }
        }

        private static bool IsWithin(string root, string full)
        {
            if (String.Equals(full, root, StringComparison.OrdinalIgnoreCase)) return true;
            // The separator added to root keeps a sibling folder such as "Ixnevia2" from counting
            // as inside "Ixnevia".
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasReparsePointUpTo(string root, string full)
        {
            // a junction or directory symlink in the middle makes content that is not inside the root
            string current = full;
            // The walk checks the path and each parent up to, but not including, the root itself.
            while (!String.Equals(current, root, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (File.Exists(current) || Directory.Exists(current))
                    {
                        FileAttributes attrs = File.GetAttributes(current);
                        if ((attrs & FileAttributes.ReparsePoint) != 0) return true;
                    }
                }
                catch { return true; }
                string parent = Path.GetDirectoryName(current);
                // If GetDirectoryName stops getting shorter, the loop stops instead of spinning at
                // the drive root.
                if (String.IsNullOrEmpty(parent) || parent.Length >= current.Length) break;
                current = parent.TrimEnd(k_Separators);
            }
            return false;
        }
    }
}
