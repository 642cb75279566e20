using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

// The stand-in listens on the service's fixed port, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaVik.Tests
{
    /// <summary>
    /// Each test gets a fresh stand-in service and a fresh temporary folder that is both its data
    /// folder and the current folder, where the library's "C:\..." ini paths are plain file names.
    /// </summary>
    [Collection("service")]
    public abstract class ServiceTest : IDisposable
    {
        protected const string sUserIni = "C:\\ProgramData\\cFos\\cFosSpeed\\user.ini";
        protected const string sSettingsIni = "C:\\ProgramData\\cFos\\cFosSpeed\\settings.ini";
        protected readonly string sFolder;
        protected readonly cfos_service.Service service;

        static readonly string sSystemTemp = Path.GetTempPath();
        readonly string[] sOldLogs = Directory.GetFiles(sSystemTemp, "*_LogData.xml");

        protected ServiceTest()
        {
            sFolder = Path.Combine(sSystemTemp, "norvavik_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            Directory.SetCurrentDirectory(sFolder);
            service = new cfos_service.Service(sFolder);
            service.Start();
        }

        public virtual void Dispose()
        {
            service.Stop();
            Directory.SetCurrentDirectory(sSystemTemp);
            Directory.Delete(sFolder, true);
            foreach (string sLog in NewLogs()) File.Delete(sLog);
        }

        /// <summary>
        /// The XML logs that the library wrote to the temp folder during this test.
        /// </summary>
        protected string[] NewLogs()
        {
            return Directory.GetFiles(sSystemTemp, "*_LogData.xml").Except(sOldLogs).ToArray();
        }

        /// <summary>
        /// Sends a command straight to the stand-in: to set a value the library only reads, as the
        /// real service's own measurements would, or to see what the stand-in now holds.
        /// </summary>
        protected static string Send(string sCommand)
        {
            using (WebClient client = new WebClient())
            {
                return client.UploadString(cfos_service.Service.sPrefix + "spd?" + sCommand, "");
            }
        }

        protected void WriteData(string sFile, string sText)
        {
            File.WriteAllText(Path.Combine(sFolder, sFile), sText);
        }
    }
}
