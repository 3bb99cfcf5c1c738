/*
 * Turns a mix of file and folder paths into a lazy stream of file paths. Folders are walked with
 * an explicit stack rather than recursion, yielding each folder's files before pushing its
 * subfolders; subfolders that are reparse points, or whose attributes cannot be read, are skipped.
 * Folders that cannot be listed go into the caller's errors collection and the log, and the walk
 * continues. Because both methods are iterators, nothing runs and errors stays unfilled until the
 * result is enumerated.
 */
using System;

using System.Collections.Generic;


using System.IO;



using StringTables;





namespace ImageDiagnostics {
    public static class FileScanner {



        /// <summary>展开 <paramref name="paths"/>：目录递归列出其下文件（跳过经 reparse point 进入的目录），文件原样返回。</summary>

        public static IEnumerable<string> ExpandPaths(IEnumerable<string> paths, ICollection<string> errors) {

            foreach (var path in paths) {

                // Null or empty entries, and paths that are neither an existing folder nor an
                // existing file, are dropped without an error.
                if (string.IsNullOrEmpty(path)) continue;

                if (Directory.Exists(path)) {

                    foreach (var file in EnumerateFiles(path, errors)) yield return file;

                } else if (File.Exists(path)) {

                    yield return path;

                }

            }

        }



        public static IEnumerable<string> EnumerateFiles(string root, ICollection<string> errors) {

            var stack = new Stack<string>();

            stack.Push(root);

            while (stack.Count > 0) {

                string dir = stack.Pop();



                /* 列当前目录下的文件 */

                string[] files = null;

                try { files = Directory.GetFiles(dir, StringPool.Text240(), SearchOption.TopDirectoryOnly); }

                catch (Exception ex) {

                    if (errors != null) errors.Add(dir);

                    ErrorLog.Write(StringPool.Text241() + dir + StringPool.Text242() + ex.GetType().Name);

                }

                if (files != null) {

                    foreach (var file in files) yield return file;

                }



                /* 列当前目录下的子目录，压入同一 stack。 */

                string[] subdirs = null;

                try { subdirs = Directory.GetDirectories(dir, StringPool.Text243(), SearchOption.TopDirectoryOnly); }

                catch (Exception ex) {

                    // A folder whose file listing already failed was recorded above, so it is
                    // added only once.
                    if (files != null && errors != null) errors.Add(dir);

                    ErrorLog.Write(StringPool.Text244() + dir + StringPool.Text242() + ex.GetType().Name);

                }

                if (subdirs != null) {

                    foreach (var sub in subdirs) {

                        try {

                            // reparse point（junction / symlink）— 跳过防环路 + 防隐性重复

                            var attr = File.GetAttributes(sub);

                            if ((attr & FileAttributes.ReparsePoint) != 0) continue;

                        } catch {

                            // 看不到 attribute 就跳过，宁缺毋滥

                            continue;

                        }

                        // The stack is last-in first-out, so the last subfolder listed is walked
                        // first; the root itself is never checked for being a reparse point.
                        stack.Push(sub);

                    }

                }

            }

        }



    }

}
