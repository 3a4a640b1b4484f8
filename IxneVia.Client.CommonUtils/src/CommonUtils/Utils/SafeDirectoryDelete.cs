/*
 * Deletes a directory tree only after the path passes the SecurePath checks. It then walks the
 * tree itself so that no reparse point is followed: a linked subdirectory is removed as an entry
 * and its target is left alone. Failures come back as an error string instead of an exception.
 */
using System;
using System.IO;

namespace IxneVia.Client.CommonUtils.Utils;

public static class SafeDirectoryDelete
{
    public static bool TryDeleteTree(string path, out string error)
    {
        error = null;

        if (!SecurePath.IsLocalFixedDrivePath(path))
        {
            error = "not an absolute path on a local fixed drive";
            return false;
        }

        if (!SecurePath.TryResolveWithinIxneviaRoots(path, out string canonical))
        {
            error = "outside the Ixnevia roots, or reached through a reparse point";
            return false;
        }

        // A missing directory counts as success, so a repeated call still returns true.
        if (!Directory.Exists(canonical))
        {
            return true;
        }

        // A reparse point at the top is refused. When its attributes can't be read, the read error
        // becomes the message.
        if (IsReparsePoint(canonical, out string attrError))
        {
            error = attrError ?? "target is a reparse point";
            return false;
        }

        try
        {
            DeleteTreeWithoutFollowingLinks(canonical);
            return true;
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
    }

    private static void DeleteTreeWithoutFollowingLinks(string directory)
    {
        // Files go first, so the non-recursive Directory.Delete at the end finds the directory
        // empty.
        foreach (string file in Directory.GetFiles(directory))
        {
            File.Delete(file);
        }

        foreach (string subDirectory in Directory.GetDirectories(directory))
        {
            if (IsReparsePoint(subDirectory, out string attrError))
            {
                if (attrError != null)
                {
                    throw new IOException("Could not read attributes of " + subDirectory + " - " + attrError);
                }

                // A non-recursive delete removes only the link entry and leaves the target's
                // contents untouched.
                Directory.Delete(subDirectory, recursive: false);
                continue;
            }

            DeleteTreeWithoutFollowingLinks(subDirectory);
        }

        Directory.Delete(directory, recursive: false);
    }

    /// <summary>
    /// A failed attribute read returns true, so an unknown entry is treated like a link and is
    /// never descended into.
    /// </summary>
    private static bool IsReparsePoint(string path, out string error)
    {
        error = null;
        try
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
        }
        catch (Exception e)
        {
            error = e.Message;
            return true;
        }
    }
}
