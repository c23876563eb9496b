/*
 * Builds an in-memory tree of DirData nodes for the local drives, with each folder's Size summed
 * from the files beneath it. CreateRootDir makes one root per drive from FileTools.GetDrives and
 * passes it to the recursive AddChildForDir, which reads each folder's subfolders and files
 * through FileTools and links every child to its Parent. Child nodes store no path. GetDirPath and
 * GetFilePath rebuild paths by walking Parent links up to the root, whose DirPath holds the drive
 * prefix. The finished roots are appended to the shared static TheFiles list.
 */
using TelneTor.Utils;
using System.Collections.Generic;

namespace TelneTor.MsgManager
{

    internal class FileManager
    {

        /// <summary>
        /// Shared by all callers; each CreateRootDir call appends another set of drive roots to
        /// whatever the list already holds.
        /// </summary>
        public static List<DirData> TheFiles = new List<DirData>();



        private static FileManager instance = null;
        private static readonly object obj = new object();


        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from each creating one.
        /// </summary>
        public static FileManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (obj)
                    {
                        if (instance == null)
                        {
                            instance = new FileManager();
                        }
                    }
                }
                return instance; // 确保返回同一个实例
            }

        }



        //生成根节
        public void CreateRootDir()
        {

            List<string> initDir = FileTools.GetDrives();

            foreach (string dirInfo in initDir)
            {
                // Roots use Type 0 and Flag 0, and DirPath is the drive name plus ":\", so "D"
                // becomes "D:\"; the path helpers read DirPath only from the top node.
                DirData temp = new DirData()
                {
                    DirName = "本地磁盘" + dirInfo,
                    DirPath = dirInfo + @":\",
                    DirState = 0,
                    Type = 0,
                    Flag = 0
                };

                // The whole drive is scanned before its root is added to TheFiles, so this call
                // lasts as long as a full walk of the drive.
                temp.Size = AddChildForDir(temp);

                TheFiles.Add(temp);
            }

        }


        /// <summary>
        /// Prepends each ancestor's DirName plus a backslash until it reaches the node with no
        /// Parent, then prefixes that node's DirPath: root "D:\" with child "a" and grandchild "b"
        /// gives "D:\a\b\" for b, and a root alone gives just its DirPath.
        /// </summary>
        public static string GetDirPath(DirData dir)
        {

            System.Text.StringBuilder PathBuilder = new System.Text.StringBuilder();

            while (dir.Parent != null)
            {
                PathBuilder.Insert(0, dir.DirName + @"\");
                dir = dir.Parent;

            }
            PathBuilder.Insert(0, dir.DirPath);
            return PathBuilder.ToString();
        }


        /// <summary>
        /// Same walk as GetDirPath, but it starts at the file's parent and ends with the file name
        /// and no trailing backslash, so x.txt under D:\a gives "D:\a\x.txt"; the file must have a
        /// Parent.
        /// </summary>
        public static string GetFilePath(DirData file)
        {
            System.Text.StringBuilder PathBuilder = new System.Text.StringBuilder();

            DirData temp = file.Parent;

            while (temp.Parent != null)
            {
                PathBuilder.Insert(0, temp.DirName + @"\");
                temp = temp.Parent;

            }
            PathBuilder.Insert(0, temp.DirPath);
            PathBuilder.Append(file.DirName);

            return PathBuilder.ToString();
        }


        /// <summary>
        /// Fills ChildrenDir and ChildrenFile from disk, recursing into every subfolder, and
        /// returns the byte total of all files underneath. Folders get Type 1 and a Flag one above
        /// their parent's, so Flag is the depth below the root. Files get Type 2 and their own
        /// length as Size. DirState 1 and the TargetDriver fields are copied down to each child.
        /// </summary>
        private static long AddChildForDir(DirData dir)
        {
            long totalSize = 0;

            string dirPath = GetDirPath(dir);

            List<string> dirChildrenDir = FileTools.GetDirFrom(dirPath); ;


            foreach (string subDir in dirChildrenDir)
            {
                long dirSize = 0;

                // A folder named Recovery is skipped only directly under a node whose DirPath is
                // exactly C:\.
                if (!(!string.IsNullOrEmpty(dir.DirPath) && dir.DirPath.Equals(@"C:\") && subDir.Equals(@"Recovery")))
                {
                    DirData newSubDir = new DirData()
                    {
                        Parent = dir,
                        DirName = subDir,

                        DirState = (dir.DirState == 1) ? 1 : 0,
                        Type = 1,
                        Flag = dir.Flag + 1,
                        Size = 0,

                        TargetDriver = dir.TargetDriver,
                        TargetDriverList = dir.TargetDriverList
                    };

                    dirSize += AddChildForDir(newSubDir);

                    newSubDir.Size = dirSize;

                    dir.ChildrenDir.Add(newSubDir);


                    totalSize += dirSize;
                }

            }


            List<string> dirChildrenFiles = FileTools.GetFilesFrom(dirPath);

            long childFileSize = 0;

            foreach (string dirChildrenFile in dirChildrenFiles)
            {
                // A file whose FileInfo or Length throws is left out of both ChildrenFile and the
                // size total.
                try
                {
                    System.IO.FileInfo fileSizeInfo = new System.IO.FileInfo(dirPath + dirChildrenFile);
                    dir.ChildrenFile.Add(new DirData()
                    {
                        Parent = dir,
                        DirName = dirChildrenFile,

                        DirState = (dir.DirState == 1) ? 1 : 0,
                        Type = 2,
                        Size = fileSizeInfo.Length,

                        TargetDriver = dir.TargetDriver,
                        TargetDriverList = dir.TargetDriverList
                    });

                    childFileSize += fileSizeInfo.Length;

                }
                catch { };


            }


            return totalSize + childFileSize;

        }


        public void GetAndCreateSubInfo(DirData DirInfo)
        {

            // A node with any child already is treated as loaded, so repeated calls add no
            // duplicates; an empty folder is rescanned on every call.
            if (DirInfo.ChildrenDir.Count > 0 || DirInfo.ChildrenFile.Count > 0)
            {
                return;
            }


            AddChildForDir(DirInfo);
        }

        public void ChangeFileSel()
        {
         
        }

    }
}
