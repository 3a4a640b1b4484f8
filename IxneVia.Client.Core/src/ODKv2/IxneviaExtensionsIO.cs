/*
 * Exposes file-system operations to an extension's browser view, with each call confined to a root
 * directory chosen by its storage-space argument. Most operations get that root through
 * ExtensionPaths, let HandleInvalidPath reject the relative path, combine the two and run the
 * System.IO call. The outcome goes to the optional JavaScript callback as a result object holding
 * Success and, on failure, an Error message. The file operations catch exceptions and turn them
 * into callback results rather than letting them escape. Directory listings and failed-deletion
 * reports turn absolute paths back into space-relative ones. Deletion has a best-effort fallback
 * that walks a directory tree and collects whatever it could not remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Managers.Media;
using IxneVia.Client.BL;
using Ixnevia.Cef;
using IxneVia.Client.Core.ODKv2.Utils;

namespace IxneVia.Client.Core.ODKv2
{
	public class IxneviaExtensionsIO : ODKv2APILocalHelper, ODKv2API.IIxneviaExtensionsIO
	{
		private static readonly ILogger _logger = LogHelper.GetLogger(false);
		/// <summary>
		/// Built once from the extension's UID and display name. It maps storage spaces to root
		/// directories and turns absolute paths back into space-relative form.
		/// </summary>
		private readonly ExtensionPaths _paths;

		public IxneviaExtensionsIO(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
		{
            // The null-conditional access lets a null extension, or one with no Data, still build
            // the helper; ExtensionPaths then receives nulls.
            _paths = new ExtensionPaths(extension?.UID, extension?.Data?.DisplayName);
        }

        protected override string Name
		{
			get { return "io"; }
		}

		/// <summary>
		/// Copies a file, or a whole directory through DirectoryUtils.CopyAll, between two paths in
		/// the same storage space. File.Copy is called without overwrite, so an existing
		/// destination file fails, and its exception message reaches the callback.
		/// </summary>
		public void copy(ODKv2API.StorageSpace space, string source, string destination, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			// This check runs before any path work, so an empty argument never reaches
			// HandleInvalidPath or Path.Combine.
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(destination))
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = "Source or destination path not provided."
					});
				}

				return;
			}

			var pathInRoots = _paths.SpaceToPath(space);
			// When either check returns true, the method returns without invoking the callback
			// itself. The || short-circuits, so the destination is not checked once the source has
			// been rejected.
			if (_paths.HandleInvalidPath(pathInRoots, source, callback) || _paths.HandleInvalidPath(pathInRoots, destination, callback))
			{
				return;
			}

			try
			{
				var sourcePath = Path.Combine(pathInRoots, source);
				var destinationPath = Path.Combine(pathInRoots, destination);
				// A file is tested before a directory. A path that is neither gives "Source path
				// does not exist." rather than an exception.
				if (File.Exists(sourcePath))
				{
					File.Copy(sourcePath, destinationPath);
				}
				else if (Directory.Exists(sourcePath))
				{
					DirectoryInfo sourceInfo = new DirectoryInfo(sourcePath);
					DirectoryInfo destinationInfo = new DirectoryInfo(destinationPath);
					DirectoryUtils.CopyAll(sourceInfo, destinationInfo);
				}
				else
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.JSFunctionBaseResult
						{
							Success = false,
							Error = "Source path does not exist."
						});
					}

					return;
				}
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			// Reached only when the copy finished without throwing.
			if (callback != null)
			{
				callback.Invoke(new ODKv2API.JSFunctionBaseResult
				{
					Success = true
				});
			}
		}

		/// <summary>
		/// Moves or renames a file or directory within one storage space. There is no separate
		/// empty-path test here, so empty arguments go straight to HandleInvalidPath. File.Move and
		/// Directory.Move throw when the destination already exists, and that message is what the
		/// callback receives.
		/// </summary>
		public void move(ODKv2API.StorageSpace space, string source, string destination, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			var pathInRoots = _paths.SpaceToPath(space);
			if (_paths.HandleInvalidPath(pathInRoots, source, callback) || _paths.HandleInvalidPath(pathInRoots, destination, callback))
			{
				return;
			}

			try
			{
				var sourcePath = Path.Combine(pathInRoots, source);
				var destinationPath = Path.Combine(pathInRoots, destination);
				if (File.Exists(sourcePath))
				{
					File.Move(sourcePath, destinationPath);
				}
				else if (Directory.Exists(sourcePath))
				{
					Directory.Move(sourcePath, destinationPath);
				}
				else
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.JSFunctionBaseResult
						{
							Success = false,
							Error = "Source path does not exist."
						});
					}

					return;
				}
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			if (callback != null)
			{
				callback.Invoke(new ODKv2API.JSFunctionBaseResult
				{
					Success = true
				});
			}
		}

		/// <summary>
		/// Directory.CreateDirectory also creates missing parents and accepts a directory that
		/// already exists, so both cases report success.
		/// </summary>
		public void createDirectory(ODKv2API.StorageSpace space, string path, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			var pathInRoots = _paths.SpaceToPath(space);
			if (_paths.HandleInvalidPath(pathInRoots, path, callback))
			{
				return;
			}

			try
			{
				Directory.CreateDirectory(Path.Combine(pathInRoots, path));
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			if (callback != null)
			{
				callback.Invoke(new ODKv2API.JSFunctionBaseResult
				{
					Success = true
				});
			}
		}

		/// <summary>
		/// Deletes a file, or a directory recursively, within a storage space. Leftovers that could
		/// not be removed are reported through DeleteResult.UndeletedContent.
		/// </summary>
		public void delete(ODKv2API.StorageSpace space, string path, ODKv2API.JSFunctionDescriptor<ODKv2API.DeleteResult> callback)
		{
			var pathInRoots = _paths.SpaceToPath(space);
			if (string.IsNullOrEmpty(path))
			{
				// Turning null into an empty string keeps Path.Combine from throwing. With an
				// empty path, the combined target is the space root itself.
				path = string.Empty;
			}

			// specific case of media folder
			bool skipPathError = (space == ODKv2API.StorageSpace.AppWithMediaFolderAccess || space == ODKv2API.StorageSpace.AppPublicWithMediaFolderAccess) && IsMediaPathValid(path);
			// In the two media-folder spaces, a path whose containing folder
			// DiskMediaExtensionAccessor accepts skips HandleInvalidPath entirely. An empty path
			// never qualifies, because IsMediaPathValid returns false for it.
			if (!skipPathError && _paths.HandleInvalidPath(pathInRoots, path, callback))
			{
				return;
			}

			try
			{
				var filePath = Path.Combine(pathInRoots, path);
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
				else if (Directory.Exists(filePath))
				{
					try
					{
						// An IOException from this recursive delete, such as one caused by a file
						// in use, triggers the item-by-item fallback below.
						Directory.Delete(filePath, true);
					}
					catch (IOException ex)
					{
						// The fallback removes what it can and returns the leftovers. The result
						// still reports Success false, even if the fallback removed everything.
						var deletionFailures = TryDeleteDirectory(space, filePath);
						if (callback != null)
						{
							callback.Invoke(new ODKv2API.DeleteResult
							{
								Success = false,
								Error = "Failed to delete directory content: " + ex.Message,
								UndeletedContent = deletionFailures.ToArray()
							});
						}

						return;
					}
					catch (Exception e)
					{
						// Failures other than IOException, such as UnauthorizedAccessException,
						// are reported without trying the fallback.
						if (callback != null)
						{
							callback.Invoke(new ODKv2API.DeleteResult
							{
								Success = false,
								Error = e.Message
							});
						}

						return;
					}
				}
				else
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.DeleteResult
						{
							Success = false,
							Error = "File or directory do not exist"
						});
					}
					return;
				}
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.DeleteResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			if (callback != null)
			{
				callback.Invoke(new ODKv2API.DeleteResult
				{
					Success = true
				});
			}
		}

		/// <summary>
		/// Lists the immediate subdirectories and files of a path in a storage space and returns
		/// them in space-relative form. An empty path lists the space root.
		/// </summary>
		public void dir(ODKv2API.StorageSpace space, string path, ODKv2API.JSFunctionDescriptor<ODKv2API.DirResult> callback)
		{
			var pathInRoots = _paths.SpaceToPath(space);
			if (_paths.HandleInvalidPath(pathInRoots, path, callback))
			{
				return;
			}

			var currentUserPath = string.Empty;
			// Combining the paths has its own try, so any exception from it is reported before the
			// disk is touched.
			try
			{
				currentUserPath = string.IsNullOrEmpty(path)
					? pathInRoots
					: Path.Combine(pathInRoots, path);
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.DirResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			try
			{
				// Creates the space root if it is missing, so listing a new space's root returns
				// empty lists instead of an error. Failures here are only logged, and a missing
				// subpath still throws in GetDirectories.
				AssureDirectoryExists(pathInRoots);
				var directories = Directory.GetDirectories(currentUserPath);
				var relativeDirectories = new List<string>();
                // Each absolute entry goes back through ExtensionPaths so the lists use
                // space-relative form.
                directories.ForEach(dir => relativeDirectories.Add(_paths.GetSpaceRelativePath(space, dir)));
                var files = Directory.GetFiles(currentUserPath);
				var relativeFiles = new List<string>();
				files.ForEach(file => relativeFiles.Add(_paths.GetSpaceRelativePath(space, file)));
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.DirResult
					{
						Success = true,
						Files = relativeFiles,
						Directories = relativeDirectories
					});
				}
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.DirResult
					{
						Success = false,
						Error = e.Message
					});
				}
			}
		}

		/// <summary>
		/// Reports whether a path is a file or a directory. A missing path comes back as Success
		/// false, with an error containing the full combined path, rather than as a third type.
		/// </summary>
		public void exist(ODKv2API.StorageSpace space,string path, ODKv2API.JSFunctionDescriptor<ODKv2API.ExistResult> callback)
		{
			if (string.IsNullOrEmpty(path))
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.ExistResult
					{
						Success = false,
						Error = "Path not provided."
					});
				}

				return;
			}

			var pathInRoots = _paths.SpaceToPath(space);
			if (_paths.HandleInvalidPath(pathInRoots, path, callback))
			{
				return;
			}
			try
			{
				var fullpath = Path.Combine(pathInRoots, path);
				if (File.Exists(fullpath))
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.ExistResult
						{
							Success = true,
							Type = ODKv2API.FileType.File
						});
					}
				}
				else if (Directory.Exists(fullpath))
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.ExistResult
						{
							Success = true,
							Type = ODKv2API.FileType.Directory
						});
					}
				}
				else
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.ExistResult
						{
							Success = false,
							Error = fullpath + " does not exist."
						});
					}
				}
			}
			catch (Exception ex)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.ExistResult
					{
						Success = false,
						Error = ex.Message
					});
				}
			}
		}

		public async void readTextFile(ODKv2API.StorageSpace space, string path, ODKv2API.JSFunctionDescriptor<ODKv2API.ReadTextFileResult> callback)
		{
			throw new Exception("Sync Function!");
		}

		public async void writeTextFile(ODKv2API.StorageSpace space, string path, string content, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			throw new Exception("Sync Function!");
		}

		/// <summary>
		/// Returns the space's root directory without checking it or creating it on disk.
		/// </summary>
		public void getStoragePath(ODKv2API.StorageSpace space, ODKv2API.JSFunctionDescriptor<ODKv2API.GetStoragePathResult> callback)
		{
			if (callback != null)
			{
				callback.Invoke(new ODKv2API.GetStoragePathResult
				{
					Success = true,
					Path = _paths.SpaceToPath(space)
				});
			}
		}

        /// <summary>
        /// Removes a tree depth-first on a best-effort basis. It deletes the directory's files,
        /// recurses into subdirectories, then tries a non-recursive delete of the directory itself,
        /// which fails while anything remains. Every failure is swallowed and recorded as
        /// space-relative content. Example: folder A holding locked file f and empty folder B
        /// yields f as File and A as Directory; B is removed and not listed.
        /// </summary>
        private List<ODKv2API.Content> TryDeleteDirectory(ODKv2API.StorageSpace space, string path)
        {
			var faildDeletions = new List<ODKv2API.Content>();

			try
			{
                // If listing the files throws, no files are deleted or reported, but the
                // subdirectory pass still runs.
                string[] files = Directory.GetFiles(path);
                foreach (var file in files)
                {
					try
					{
                        File.Delete(file);
                    }
					catch
					{
						// If the relative path cannot be computed, that failure is left out of the
						// report rather than stopping the walk.
						try
						{
                            var relativePath = _paths.GetSpaceRelativePath(space, file);
                            faildDeletions.Add(new ODKv2API.Content
                            {
                                Type = ODKv2API.FileType.File,
                                Path = relativePath
                            });
                        }
						catch {}
                    }
                }
            }
			catch { }

			try
			{
                var directories = Directory.GetDirectories(path);
                foreach (var directory in directories)
                {
                    var subDeletions = TryDeleteDirectory(space, directory);
					faildDeletions.AddRange(subDeletions);
                }
            }
			catch { }

			try
			{
                Directory.Delete(path);
            }
			catch
			{
				try
				{
                    var relativePath = _paths.GetSpaceRelativePath(space, path);
                    faildDeletions.Add(new ODKv2API.Content
					{
					    Type = ODKv2API.FileType.Directory,
					    Path = relativePath
					});
                }
				catch { }
            }

			return faildDeletions;
        }

		/// <summary>
		/// Only logs on failure, so callers go on and meet their own error when they actually use
		/// the directory.
		/// </summary>
		private static void AssureDirectoryExists(string rootPath)
		{
			try
			{
				if (!Directory.Exists(rootPath))
				{
					Directory.CreateDirectory(rootPath);
				}
			}
			catch (Exception e)
			{
				_logger.LogError("Failed to create directory " + rootPath, e);
			}
		}

		/// <summary>
		/// Returns true when DiskMediaExtensionAccessor lets the extension access the folder
		/// containing the path. Empty paths and any exception, including one from a null Extension
		/// or Data, give false.
		/// </summary>
		private bool IsMediaPathValid(string path)
		{
			try
			{
				if (string.IsNullOrEmpty(path))
				{
					return false;
				}

				// Only the containing folder is checked: for a\b\c.jpg the query concerns a\b.
				var folder = Path.GetDirectoryName(path);

				return DiskMediaExtensionAccessor.IsMediaFolderExtensionAccessible(folder, Extension.UID, Extension.Data.DisplayName);

			}
			catch
			{
				return false;
			}
		}
	}
}
