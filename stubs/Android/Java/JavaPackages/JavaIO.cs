// Stands in for Java.IO (File, FileDescriptor, IOException/FileNotFoundException, FileInputStream/FileOutputStream with their channels, OutputStreamWriter, IOException) over System.IO.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Runtime;

namespace Java.IO
{
    public partial class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }

        public IOException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class FileNotFoundException : IOException
    {
        public FileNotFoundException()
        {
        }

        public FileNotFoundException(string message) : base(message)
        {
        }

        public FileNotFoundException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname)
        {
            // A null path throws a RuntimeException carrying the message, not the
            // Java.Lang.NullPointerException that Java's File throws.
            if (pathname == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: pathname is null");
            }
            path = Normalize(pathname);
        }

        public File(string parent, string child)
        {
            // With a parent, a null child becomes an empty name here, where Java throws a
            // NullPointerException.
            path = parent == null ? Normalize(child) : Normalize(System.IO.Path.Combine(parent, child ?? string.Empty));
        }

        public File(File parent, string child) : this(parent == null ? null : parent.Path, child)
        {
        }

        public File(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            path = string.Empty;
        }

        static string Normalize(string p)
        {
            // Only trailing slashes are trimmed ("a/b/" gives "a/b", "/" stays); Java's File also
            // collapses repeated slashes, which stay here.
            if (p.Length > 1)
            {
                p = p.TrimEnd('/');
            }
            return p;
        }

        public static string Separator
        {
            get { return "/"; }
        }

        public static char SeparatorChar
        {
            get { return '/'; }
        }

        public string Path
        {
            get { return path; }
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path.Length == 0 ? "." : path); }
        }

        public File AbsoluteFile
        {
            get { return new File(AbsolutePath); }
        }

        /// <summary>The absolute path with ".", ".." and symbolic links resolved.</summary>
        public string CanonicalPath
        {
            get
            {
                string full = AbsolutePath;
                try
                {
                    FileSystemInfo info = Directory.Exists(full) ? new DirectoryInfo(full) : (FileSystemInfo)new FileInfo(full);
                    // GetFullPath resolves "." and "..", but only a link at the last component is
                    // followed; Java resolves links in every component of the path.
                    FileSystemInfo target = info.LinkTarget != null ? info.ResolveLinkTarget(true) : null;
                    return target != null ? target.FullName : full;
                }
                catch (System.Exception e)
                {
                    throw new IOException(e.Message);
                }
            }
        }

        public File CanonicalFile
        {
            get { return new File(CanonicalPath); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(path); }
        }

        public string Parent
        {
            get
            {
                string parent = System.IO.Path.GetDirectoryName(path);
                return string.IsNullOrEmpty(parent) ? null : parent;
            }
        }

        public File ParentFile
        {
            get { return Parent == null ? null : new File(Parent); }
        }

        public bool IsDirectory
        {
            get { return Directory.Exists(path); }
        }

        public bool IsFile
        {
            get { return System.IO.File.Exists(path); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(path) || Directory.Exists(path);
        }

        public bool CanRead()
        {
            // Only checks that the path exists; Java also checks the read permission.
            return Exists();
        }

        public long Length()
        {
            return System.IO.File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public long LastModified()
        {
            if (!Exists())
            {
                return 0;
            }
            return new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
        }

        public bool Mkdir()
        {
            if (Exists() || Parent != null && !Directory.Exists(Parent))
            {
                return false;
            }
            Directory.CreateDirectory(path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                using (new FileStream(path, FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (System.Exception e)
            {
                throw new IOException(e.Message);
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                    return true;
                }
                if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
                {
                    Directory.Delete(path);
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public bool RenameTo(File dest)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Move(path, dest.path, true);
                    return true;
                }
                if (Directory.Exists(path))
                {
                    Directory.Move(path, dest.path);
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(path))
            {
                return null;
            }
            // Entries come sorted by ordinal order; Java's File lists them in no set order.
            return Directory.GetFileSystemEntries(path).OrderBy(p => p, StringComparer.Ordinal).Select(p => new File(p)).ToArray();
        }

        public string[] List()
        {
            File[] files = ListFiles();
            return files == null ? null : files.Select(f => f.Name).ToArray();
        }

        static readonly Random random = new Random();

        /// <summary>Makes a new empty file with a random name between prefix and suffix in the directory (the temp folder if null).</summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            if (prefix == null || prefix.Length < 3)
            {
                throw new Java.Lang.IllegalArgumentException("Prefix string too short");
            }
            string dir = directory == null ? System.IO.Path.GetTempPath() : directory.Path;
            if (!Directory.Exists(dir))
            {
                throw new IOException("No such file or directory: " + dir);
            }
            while (true)
            {
                long n;
                lock (random)
                {
                    n = random.NextInt64(long.MaxValue);
                }
                var file = new File(dir, prefix + n + (suffix ?? ".tmp"));
                if (file.CreateNewFile())
                {
                    return file;
                }
            }
        }

        public static File CreateTempFile(string prefix, string suffix)
        {
            return CreateTempFile(prefix, suffix, null);
        }

        public override string ToString()
        {
            return path;
        }

        public override bool Equals(object obj)
        {
            return obj is File f && f.path == path;
        }

        public override int GetHashCode()
        {
            return path.GetHashCode() ^ 1234321;
        }
    }

    /// <summary>An open file as the system hands it out (ParcelFileDescriptor.FileDescriptor): here the file's path.</summary>
    public sealed partial class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor()
        {
        }

        public FileDescriptor(string path)
        {
            Path = path;
        }

        /// <summary>The descriptor of an opened file (what the stand-in's content resolver hands out).</summary>
        public static FileDescriptor ForPath(string path)
        {
            return new FileDescriptor(path);
        }

        public string Path { get; }

        public bool Valid()
        {
            // True whenever the file exists at the path; Java's FileDescriptor is valid while its
            // open descriptor stays open, whatever happens to the file.
            return Path != null && System.IO.File.Exists(Path);
        }
    }

    public partial class FileInputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        Java.Nio.Channels.FileChannel channel;

        public FileInputStream(string name)
        {
            try
            {
                stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (System.Exception e)
            {
                throw new FileNotFoundException(name + ": open failed: " + e.Message);
            }
        }

        public FileInputStream(File file) : this(file.Path)
        {
        }

        public FileInputStream(FileDescriptor fdObj) : this(fdObj.Path)
        {
        }

        public Java.Nio.Channels.FileChannel Channel
        {
            get { return channel ?? (channel = new Java.Nio.Channels.FileChannel(stream)); }
        }

        public int Read(byte[] buffer)
        {
            int n = stream.Read(buffer, 0, buffer.Length);
            // An empty buffer also gives -1 here, where Java returns 0 for a zero-length read.
            return n == 0 ? -1 : n;
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }

    public partial class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        Java.Nio.Channels.FileChannel channel;

        public FileOutputStream(string name) : this(name, false)
        {
        }

        public FileOutputStream(string name, bool append)
        {
            try
            {
                stream = new FileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (System.Exception e)
            {
                throw new FileNotFoundException(name + ": open failed: " + e.Message);
            }
        }

        public FileOutputStream(File file) : this(file.Path, false)
        {
        }

        public FileOutputStream(File file, bool append) : this(file.Path, append)
        {
        }

        public FileOutputStream(FileDescriptor fdObj) : this(fdObj.Path, false)
        {
        }

        public Java.Nio.Channels.FileChannel Channel
        {
            get { return channel ?? (channel = new Java.Nio.Channels.FileChannel(stream)); }
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }

    /// <summary>Writes text (UTF-8) to a stream, as Xamarin binds java.io.OutputStreamWriter over a System.IO.Stream.</summary>
    public partial class OutputStreamWriter : Java.Lang.Object
    {
        readonly Stream stream;
        readonly Encoding encoding;

        public OutputStreamWriter(Stream @out)
        {
            stream = @out;
            encoding = new UTF8Encoding(false);
        }

        public OutputStreamWriter(Stream @out, string charsetName)
        {
            stream = @out;
            encoding = Encoding.GetEncoding(charsetName);
        }

        public void Write(string str)
        {
            if (str == null)
            {
                // A null string is written as the text "null" here; Java's Writer throws a
                // NullPointerException.
                str = "null";
            }
            byte[] bytes = encoding.GetBytes(str);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Flush();
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }
}

namespace Java.Nio.Channels
{
    /// <summary>A channel over an open file: its size, and copies from another channel.</summary>
    public partial class FileChannel : Java.Lang.Object
    {
        readonly FileStream stream;

        internal FileChannel(FileStream stream)
        {
            this.stream = stream;
        }

        public long Size()
        {
            return stream.Length;
        }

        public long Position()
        {
            return stream.Position;
        }

        /// <summary>Copies up to count bytes from the source channel's position into this file at position.</summary>
        public long TransferFrom(FileChannel src, long position, long count)
        {
            if (position > stream.Length)
            {
                return 0;
            }
            // Leaves this file's position just past the bytes written, whereas Java's transferFrom
            // does not change this channel's position.
            stream.Position = position;
            var buffer = new byte[81920];
            long done = 0;
            while (done < count)
            {
                int n = src.stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count - done));
                if (n <= 0)
                {
                    break;
                }
                stream.Write(buffer, 0, n);
                done += n;
            }
            stream.Flush();
            return done;
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }
}
