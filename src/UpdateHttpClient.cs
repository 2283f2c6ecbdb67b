/*
 * Posts form-encoded data to one fixed update endpoint and either returns a short text reply or
 * downloads a zip into a temp folder and extracts it. Both request and requestZip send the same
 * POST and reject any reply whose first three bytes are not 'S', 'N' and a zero byte. requestZip
 * saves the rest of the body to download.zip under tempPath, checks every entry against that
 * folder, then extracts it while reporting percentage progress to the BackgroundWorker passed as
 * sender. Failures come back as return values (null or negative codes), not exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

using System.ComponentModel;

using Ionic.Zip;

namespace obberio
{
    class UpdateHttpClient
    {
        private const string uploadURL = "http://updates.example/w1plus/index.php";

        private const string downZipFile = "download.zip";

        /// <summary>
        /// Base folder for the downloaded zip and its extracted files; paths are built by appending
        /// a backslash, so it is given without a trailing separator.
        /// </summary>
        public string tempPath = "";

        public UpdateHttpClient(string tmpdir)
        {
            tempPath = tmpdir;
            // Every construction adds another listener, so with several instances each Debug
            // message reaches the console once per instance.
            Debug.Listeners.Add((new TextWriterTraceListener(Console.Out)));
        }

        /// <summary>
        /// Returns the reply text after the three-byte header, at most 256 bytes decoded as ASCII,
        /// or null on any failure, including a reply shorter than three bytes, where the header
        /// indexing throws.
        /// </summary>
        public string request(string postData)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream dataStream = null;
            BinaryReader br = null;
            byte[] responseData;

            try
            {

                // ASCII encoding turns any non-ASCII character into '?', so postData is expected
                // to be already URL-encoded.
                byte[] sendBytes = Encoding.ASCII.GetBytes(postData);
                //PostメソッドでWebRequestを作る
                request = (HttpWebRequest)WebRequest.Create(uploadURL);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = sendBytes.Length;

                Stream os = request.GetRequestStream();
                os.Write(sendBytes, 0, sendBytes.Length);
                os.Close();
                response = (HttpWebResponse)request.GetResponse();
                dataStream = response.GetResponseStream();

                br = new BinaryReader(dataStream);
                responseData = br.ReadBytes(3);
                if ((responseData[0] != 'S') || (responseData[1] != 'N') || (responseData[2] != '\0'))
                    throw new ApplicationException();
                // A single ReadBytes call, so anything past the first 256 bytes is left unread; a
                // shorter reply simply yields a shorter string.
                responseData = br.ReadBytes(256);
            }
            catch (WebException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (response != null)
                    response.Close();
            }
            return Encoding.ASCII.GetString(responseData);
        }


        /// <summary>
        /// Set by requestZip and read by zip_ExtractProgress across the ExtractAll call, so one
        /// instance serves one zip download at a time.
        /// </summary>
        private object zipSender;
        private int zipExtractFiles;
        private int zipTotalFiles;

        /// <summary>
        /// Returns 0 on success, -1 for a network or HTTP error, -4 when the header's third byte is
        /// 2, -2 for any other download failure, and -3 when the zip cannot be read, has an entry
        /// outside tempPath, or fails to extract.
        /// </summary>
        public int requestZip(string postData,object sender)
        {
            zipSender = sender;

            string zipFile;

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream dataStream = null;
            BinaryReader br = null;
            FileStream fileStream = null;
            BinaryWriter writer = null;

            System.IO.Directory.CreateDirectory(tempPath);
            System.IO.Directory.CreateDirectory(tempPath + "\\data");
            zipFile = tempPath + "\\" + downZipFile;
            byte[] responseData;
            try
            {
                byte[] sendBytes = Encoding.ASCII.GetBytes(postData);
                //PostメソッドでWebRequestを作る
                request = (HttpWebRequest)WebRequest.Create(uploadURL);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = sendBytes.Length;

                Stream os = request.GetRequestStream();
                os.Write(sendBytes, 0, sendBytes.Length);
                os.Close();
                response = (HttpWebResponse)request.GetResponse();
                dataStream = response.GetResponseStream();
                br = new BinaryReader(dataStream);
                // FileMode.Create truncates an earlier download.zip, so a rejected header still
                // leaves an empty file behind.
                fileStream = new FileStream(zipFile, FileMode.Create);
                writer = new BinaryWriter(fileStream);

                responseData = br.ReadBytes(3);

                if ((responseData[0] != 'S') || (responseData[1] != 'N') || (responseData[2] != '\0'))
                {
                    // Only the third byte tells the two failures apart; the "auth" message is what
                    // the catch block below maps to -4.
                    if (responseData[2] == 2)
                        throw new ApplicationException("auth");
                    else
                        throw new ApplicationException("");

                }

                responseData = br.ReadBytes(256);
                // ReadBytes returns an empty array only at end of stream, so this copies the whole
                // body in 256-byte pieces.
                while (responseData.Length > 0)
                {
                    writer.Write(responseData);
                    responseData = br.ReadBytes(256);
                }
            }
            catch (WebException)
            {
                return -1;
            }
            catch (Exception e)
            {
                if (e.Message == "auth")
                    return -4;
                return -2;
            }
            finally
            {
                if (dataStream != null)
                    dataStream.Close();
                if (fileStream != null)
                    fileStream.Close();

                if (response != null)
                    response.Close();
            }

            try
            {
                MemoryStream listData = new MemoryStream();
                StreamWriter listOut = new StreamWriter(listData);
                var options = new ReadOptions { StatusMessageWriter = listOut };
                using (ZipFile zip = ZipFile.Read(zipFile, options))
                {
                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress);
                    zipTotalFiles = zip.Count;
                    zipExtractFiles = 0;
                    // All entries are checked before ExtractAll, so one bad entry rejects the
                    // whole archive and nothing is extracted.
                    foreach (ZipEntry entry in zip)
                    {
                        if (!IsInsideFolder(tempPath + "\\", entry.FileName))
                            throw new ApplicationException("");
                    }
                    zip.ExtractAll(tempPath + "\\");
                }
                listData.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(listData);
                string content = reader.ReadToEnd() + "\r\n";
            }
            catch (Exception)
            {
                return -3;
            }


            return 0;
        }

        /// <summary>
        /// Resolves the entry against the base folder and accepts it only if the result still
        /// starts with that folder. For example, base C:\tmp\ with entry ..\x resolves to C:\x and
        /// is rejected, while sub\a.txt gives C:\tmp\sub\a.txt and passes.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(baseDir);
            // The trailing separator stops a sibling such as C:\tmp2 from matching the prefix
            // C:\tmp.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // The cast requires requestZip's sender to be a BackgroundWorker, and ReportProgress
            // requires that worker to have progress reporting enabled.
            BackgroundWorker worker = (BackgroundWorker)zipSender;
            if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                zipExtractFiles++;
                // Counted once per extracted entry, so with 4 entries the third report is 3 * 100
                // / 4 = 75; the event fires only after an entry, so zipTotalFiles is at least 1
                // here.
                worker.ReportProgress(zipExtractFiles * 100 / zipTotalFiles);

            }
        }

    }
}
