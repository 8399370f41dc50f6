/*
 * Sends an XPS file to a named local print queue and returns the outcome as the process exit code.
 * Main runs the printer's task on its own STA thread, waits for it, then reads the stored result.
 * XPS-capable queues take the file path directly; other queues get the file's bytes streamed into
 * a new job.
 */
using System;
using System.Printing;
using System.Threading;
using System.IO;
using System.Windows.Xps.Packaging;

namespace MiveMex
{
    class Program
    {
        static int Main(string[] args)
        {
            // Arguments are positional: title, XPS file path, print queue name; any other count
            // exits with 1.
            if (args.Length != 3)
            {
                Console.WriteLine("Wrong parameters.");
                return 1;
            }

            BatchXPSPrinter printtask = new BatchXPSPrinter(args[0], args[1], args[2]);
            Thread thr = new Thread(printtask.PrintXPSTask);
            // The System.Printing and XPS packaging classes need a single-threaded apartment, so
            // the work runs on this STA thread.
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
            // Join ensures returncode is set before it is read below.
            thr.Join();

            return printtask.GetExitCode();
        }
    }
    public class BatchXPSPrinter
    {
        private string xpsfile;
        private string printqueue;
        private string title;
        /// <summary>
        /// Job identifier on success; -1 until a job is created or if a non-XPS job write fails; -2
        /// after the outer handler.
        /// </summary>
        private int returncode;

        public int GetExitCode()
        {
            return returncode;
        }

        public BatchXPSPrinter(string title, string filename, string printername)
        {
            this.title = title;
            xpsfile = filename;
            printqueue = printername;
            returncode = -1;
        }

        public void PrintXPSTask()
        {
            LocalPrintServer localPrintServer = new LocalPrintServer();
            try
            {
                PrintQueue printQueue = localPrintServer.GetPrintQueue(printqueue);

                PrintSystemJobInfo pji;

                // Only non-XPS queues need the document opened and its bytes copied.
                if (printQueue.IsXpsDevice)
                {
                    pji = printQueue.AddJob(title, xpsfile, true);
                    returncode = pji.JobIdentifier;
                }
                else
                {
                    XpsDocument doc = new XpsDocument(xpsfile, FileAccess.Read);
                    var seq = doc.FixedDocumentSequenceReader;
                    // Stays null without a fixed document sequence, which selects the ticketless
                    // AddJob overload.
                    PrintTicket documentSettings = null;

                    if (seq != null)
                    {
                        documentSettings = seq.PrintTicket;
                    }

                    // Read the xps file into memory
                    byte[] buffer = File.ReadAllBytes(xpsfile);

                    try
                    {
                        // Documents without print tickets fail to print.
                        if (documentSettings != null)
                        {
                            pji = printQueue.AddJob(title, documentSettings);
                        }
                        else
                        {
                            pji = printQueue.AddJob(title);
                        }

                        // Closing the stream after writing completes the spooled job data.
                        Stream stream = pji.JobStream;
                        stream.Write(buffer, 0, buffer.Length);
                        stream.Close();
                        returncode = pji.JobIdentifier;
                    }
                    catch (Exception e)
                    {
                        // Catch any file i/o related errors and write them to the console.
                        Console.WriteLine(e.ToString());
                    }
                    // Runs even when the job write failed, since that failure is caught above.
                    doc.Close();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown error: file={0}, printqueue={1}", xpsfile, printqueue);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.InnerException);
                returncode = -2;
            }
            finally
            {
                // Disposed on every path, success or failure.
                localPrintServer.Dispose();
            }
        }
    }
}
