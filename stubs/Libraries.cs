// Stand-ins for small outside libraries the game uses, written from how the game calls them, so
// the game builds and runs headless on .NET. Each part says what it stands in for.
using System;
using System.Collections.Generic;
using System.IO;

// Stand-in for the CodeProject FastDirectoryEnumerator: lists a folder's files through System.IO.
namespace CodeProject
{
    public class FileData
    {
        public string Path;
        public DateTime CreationTime;
    }

    public static class FastDirectoryEnumerator
    {
        public static IEnumerable<FileData> EnumerateFiles(string path)
        {
            foreach (string file in Directory.EnumerateFiles(path))
                yield return new FileData { Path = file, CreationTime = File.GetCreationTime(file) };
        }
    }
}

// Stand-in for the Flurry analytics agent: sends nothing.
public class FlurryAgent
{
    public static readonly FlurryAgent Instance = new FlurryAgent();

    public void onStartSession(string apiKey) { }
    public void setReportLocation(bool report) { }
    public void logEvent(string eventId) { }
    public void logEvent(string eventId, Dictionary<string, string> parameters) { }
}

// Stand-in for the GameAnalytics SDK (GA.API.Design / GA.API.Quality): sends nothing.
public static class GA
{
    public static class API
    {
        public static class Design
        {
            public static void NewEvent(string eventName) { }
        }

        public static class Quality
        {
            public static void NewEvent(string eventName, string message) { }
        }
    }
}

// Stand-in for .NET Framework's System.Net.ICertificatePolicy, absent from .NET 10.
namespace System.Net
{
    public interface ICertificatePolicy
    {
        bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem);
    }
}
