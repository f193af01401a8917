/*
 * Validates an install directory and keeps its state current: assigning Path reruns the check,
 * which tests the drive-letter form, whether the folder exists and the free space against the
 * loaded product's size. The shared instance reads the product description once on creation, so
 * InstructionLoader must already hold a product. CreateFolder turns a well-formed missing folder
 * into a usable one.
 */
using InstInterface;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace InstHostWpf.Services
{
    public enum PathState
    {
        Correct,
        Incorrect,
        FolderNotFound,
        NotEnoughMemory
    }

    class PathValidationService
    {
        private string path;

        private readonly ProductDescription productDescription;

        private static PathValidationService instance;

        private PathValidationService()
        {
            // Throws if no instruction has been loaded yet, because product is still null.
            productDescription = InstructionLoader.GetInstance().product.ProductDescription;
            Path = string.Empty;
        }

        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                CurrentPathState = CalculatePathState();
            }
        }

        public bool EmptyFolderValidation { get; set; }

        public PathState CurrentPathState { get; private set; }

        public static PathValidationService GetInstance()
        {
            return instance ?? (instance = new PathValidationService());
        }

        /// <summary>
        /// Create directory by given path
        /// </summary>
        /// <returns>Is creation succeed</returns>
        public bool CreateFolder()
        {
            // Only a well-formed but missing folder is created; any other state returns false
            // without touching the disk.
            if (CurrentPathState != PathState.FolderNotFound)
                return false;

            try
            {
                Directory.CreateDirectory(Path);
                // Marked Correct without rerunning the free-space check.
                CurrentPathState = PathState.Correct;
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(string.Empty, e);
                return false;
            }
        }

        /// <summary>
        /// Get directory path state
        /// </summary>
        private PathState CalculatePathState()
        {
            var expr = new Regex(@"^([1-9a-zA-Z]:)");

            try
            {
                // Requires at least three characters with a letter or a digit 1 to 9 followed by a
                // colon, so C:\ passes while C: and \\server\share are Incorrect.
                if (Path.Length < 3 ||
                    Path[1] != ':' ||
                    !expr.IsMatch(Path))
                {
                    return PathState.Incorrect;
                }
                if (Directory.Exists(Path))
                {
                    if (IsEnoughMemory())
                        return PathState.Correct;
                    else
                        return PathState.NotEnoughMemory;
                }
                return PathState.FolderNotFound;
            }
            catch (Exception e)
            {
                Logger.Write("CalculatePathState exception", e);
                return PathState.Incorrect;
            }
        }

        /// <summary>
        /// Check free space
        /// </summary>
        /// <returns>Enough for programm</returns>
        private bool IsEnoughMemory()
        {
            try
            {
                // Splitting on the colon leaves the drive letter, for example C from C:\Apps,
                // which DriveInfo accepts.
                DriveInfo dInfo = new DriveInfo(Path.Split(new[] { @":" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                // Free bytes are integer-divided into mebibytes and must strictly exceed
                // ProductSize, so 500 MiB free against a size of 500 fails.
                if (dInfo.AvailableFreeSpace / 1048576 <= productDescription.ProductSize)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                Logger.Write("Exception in IsEnoughMemory", e);
                return false;
            }
        }
    }
}
