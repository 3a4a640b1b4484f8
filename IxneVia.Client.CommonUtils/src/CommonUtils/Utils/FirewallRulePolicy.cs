/*
 * Decides whether a rule may name a given executable. ProtectedRoots builds the Ixnevia folders
 * under each Program Files location. IsAllowed runs a fixed chain of path, name, existence and
 * caller-supplied signature checks. ShouldKeepExistingRule reuses that chain for a rule already
 * present, with the install folder added to the roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Utils;

public static class FirewallRulePolicy
{
    public const string BrowserFileName = "IxneviaBrowser.exe";

    public static IReadOnlyList<string> ProtectedRoots()
    {
        var roots = new List<string>();
        try
        {
            // Appends "Ixnevia" to a Program Files path and skips blank input and case-insensitive
            // duplicates. In a 64-bit process ProgramFiles and ProgramW6432 both usually give
            // C:\Program Files, so only one C:\Program Files\Ixnevia is kept.
            void Add(string programFiles)
            {
                if (string.IsNullOrWhiteSpace(programFiles))
                {
                    return;
                }

                string root = Path.Combine(programFiles, "Ixnevia");
                if (!roots.Contains(root, StringComparer.OrdinalIgnoreCase))
                {
                    roots.Add(root);
                }
            }

            Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            Add(Environment.GetEnvironmentVariable("ProgramW6432"));
        }
        catch
        {
        }

        // If an exception is thrown, the roots gathered before it are returned, and the list may
        // be empty.
        return roots;
    }

    // Fails closed: an unresolvable path, or one outside the protected roots, is refused.
    // With `elevatedLaunch` the path is resolved first and then confined to the protected roots
    // in the same way.
    public static bool IsAllowed(
        string path,
        bool elevatedLaunch,
        IEnumerable<string> protectedRoots,
        Func<string, bool> isSignedByIxnevia,
        out string canonical,
        out string reason)
    {
        canonical = null;
        reason = null;

        if (!SecurePath.IsLocalFixedDrivePath(path))
        {
            reason = "not an absolute path on a local fixed drive";
            return false;
        }

        string resolved;
        // Only this branch normalises with Path.GetFullPath before the roots check. Otherwise the
        // raw path goes to the check, and in both cases the check's output replaces resolved.
        if (elevatedLaunch)
        {
            try
            {
                resolved = Path.GetFullPath(path);
            }
            catch
            {
                reason = "path does not resolve";
                return false;
            }

            if (!SecurePath.TryResolveWithinRoots(resolved, protectedRoots, out resolved))
            {
                reason = "not under Program Files\\Ixnevia";
                return false;
            }
        }
        else if (!SecurePath.TryResolveWithinRoots(path, protectedRoots, out resolved))
        {
            reason = "not under Program Files\\Ixnevia";
            return false;
        }

        // Only the final name is compared, ignoring case, so ...\Ixnevia\ixneviabrowser.EXE passes
        // while any other executable under the roots is refused.
        if (!string.Equals(Path.GetFileName(resolved), BrowserFileName, StringComparison.OrdinalIgnoreCase))
        {
            reason = "not IxneviaBrowser.exe";
            return false;
        }

        if (!File.Exists(resolved))
        {
            reason = "file not found";
            return false;
        }

        // Because the name and existence checks come first, isSignedByIxnevia is only called for
        // an existing IxneviaBrowser.exe that passed the roots check.
        if (!isSignedByIxnevia(resolved))
        {
            reason = "not signed by Ixnevia";
            return false;
        }

        canonical = resolved;
        return true;
    }

    // Checks an existing rule's application path with the confined policy.
    public static bool ShouldKeepExistingRule(
        string ruleApplicationPath,
        string installFolder,
        Func<string, bool> isSignedByIxnevia)
    {
        // ProtectedRoots returns a new list on each call, so adding the install folder changes
        // only this check.
        var roots = new List<string>(ProtectedRoots());
        if (!string.IsNullOrWhiteSpace(installFolder))
        {
            // Covers a browser installed outside Program Files.
            roots.Add(installFolder);
        }

        // The stored path goes straight to the roots check, and both out values are discarded.
        return IsAllowed(
            ruleApplicationPath,
            elevatedLaunch: false,
            protectedRoots: roots,
            isSignedByIxnevia: isSignedByIxnevia,
            out _,
            out _);
    }
}
