/*
 * Tests ViewModelMain against a temporary folder created per test and deleted on Dispose. The
 * address test feeds non-http URLs to the download panel's check command and reads the status and
 * visibility flags. The update test serves a version string from a local HttpListener, and Serve
 * answers one request and returns the status the check left. The conversion tests load an OGG
 * profile into the shared ProfileManager, fill the file list, await Convert and inspect the
 * recorded jobs through the MediaConverterTests helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using AudioConverter3.ViewModel;
using Xunit;

namespace AudioConverter3.Tests
{
    /// <summary>
    /// The view model's logic that touches no WPF type: the address check, the update check and
    /// the queuing of the list for the converter.
    /// </summary>
    public class ViewModelMainTests : IDisposable
    {
        readonly string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly ViewModelMain vm = new ViewModelMain();

        public ViewModelMainTests()
        {
            Directory.CreateDirectory(sFolder);
        }

        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        [Fact]
        public void CheckUrl_NoHttpAddressIsOnlyNamedInTheStatus()
        {
            // Opens the download panel; both URLs below are checked with it open.
            vm.ShowDownload();

            // A relative path and an ftp address: neither is an http address.
            foreach (string url in new[] { "music/song.mp3", "ftp://127.0.0.1/song.mp3" })
            {
                vm.Download.Url = url;
                vm.Download.CheckUrlCommand.Execute(null);

                Assert.Contains(url, vm.Status);
                // The panel stays open and the container stays hidden after a rejected address.
                Assert.True(vm.Download.Visibility);
                Assert.False(vm.ContainerVisibility);
            }
        }

        [Fact]
        public void AutoUpdate_AnnouncesOnlyAHigherVersion()
        {
            Version current = typeof(ViewModelMain).Assembly.GetName().Version;
            Version higher = new Version(current.Major, current.Minor, current.Build, current.Revision + 1);

            // Binding to port 0 makes the system pick a free port; the probe is stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener listener = new HttpListener())
            {
                string url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(url);
                listener.Start();

                // AutoUpdate is called as an argument, so its request is already on its way before
                // Serve listens; the listener queues it. The same version leaves Status null.
                Assert.Null(Serve(listener, vm.AutoUpdate(url + "version.txt"), current.ToString()));
                Assert.Equal("Version " + higher + " is available.", Serve(listener, vm.AutoUpdate(url + "version.txt"), higher.ToString()));
            }
        }

        /// <summary>
        /// Answers one request with text, waits for the check and gives the status it left.
        /// </summary>
        string Serve(HttpListener listener, Task check, string text)
        {
            // Cleared first, so a null result means the check set nothing.
            vm.Status = null;
            Task<HttpListenerContext> request = listener.GetContextAsync();
            // Bounded waits make a missing request or a hung check fail the test instead of
            // blocking it.
            Assert.True(request.Wait(10000));
            byte[] body = Encoding.ASCII.GetBytes(text);
            request.Result.Response.OutputStream.Write(body, 0, body.Length);
            // Closing the response sends it, which lets the check's read finish.
            request.Result.Response.Close();
            Assert.True(check.Wait(10000));
            return vm.Status;
        }

        [Fact]
        public void Convert_QueuesOneAudioFileJobPerEntryWithTheCurrentProfile()
        {
            Profile profile = LoadProfile();
            foreach (string name in new[] { "a.mp3", "b.wav" })
            {
                string file = Path.Combine(sFolder, name);
                File.WriteAllText(file, "");
                vm.Files.Add(new FileListItem() { Data = new FileData() { File = file } });
            }

            Assert.True(vm.Convert(sFolder).Wait(10000));

            foreach (string name in new[] { "a", "b" })
            {
                // Each output is named after its source, with the profile's extension: a.mp3 gives
                // a.ogg.
                XElement job = MediaConverterTests.Target(sFolder, name + ".ogg");
                Assert.Equal("File", (string)job.Attribute("Type"));
                // The job carries the current profile's text unchanged.
                Assert.Equal(profile.ProfileString, (string)job.Element("Profile"));
                Assert.Equal(new[] { "Audio 0" }, MediaConverterTests.Streams(job));
            }
        }

        [Fact]
        public void Convert_AudioCDByItsTrackFilesDVDByItsTitles()
        {
            LoadProfile();
            string cd = Path.Combine(sFolder, "CD");
            Directory.CreateDirectory(cd);
            File.WriteAllText(Path.Combine(cd, "Track01.cda"), "");
            File.WriteAllText(Path.Combine(cd, "Track02.cda"), "");
            // An entry flagged as both DVD and audio CD is converted track by track from the .cda
            // files in its folder.
            vm.Files.Add(new FileListItem() { Data = new FileData() { File = cd, Title = "CD", IsDVD = true, IsAudioCD = true } });

            string dvd = Path.Combine(sFolder, "DVD");
            Directory.CreateDirectory(dvd);
            List<FileData> titles = new List<FileData>()
            {
                new FileData() { Title = "DVD - Title 1", DVDTitleNumber = 0 },
                new FileData() { Title = "DVD - Title 3", DVDTitleNumber = 2, LanguageSelected = 1 }
            };
            vm.Files.Add(new FileListItem() { Data = new FileData() { File = dvd, IsDVD = true, Titles = titles } });

            Assert.True(vm.Convert(sFolder).Wait(10000));

            // Track files are named after the entry title and the file name; Track02 is recorded
            // with Track="1".
            XElement track = MediaConverterTests.Target(sFolder, "CD Track02.ogg");
            Assert.Equal("AudioCD", (string)track.Attribute("Type"));
            Assert.Equal("1", (string)track.Attribute("Track"));
            Assert.True(File.Exists(Path.Combine(sFolder, "CD Track01.ogg")));

            // DVD outputs take the title text as their file name.
            XElement title = MediaConverterTests.Target(sFolder, "DVD - Title 3.ogg");
            Assert.Equal("DVD", (string)title.Attribute("Type"));
            Assert.Equal("2", (string)title.Attribute("Title"));
            Assert.Equal(new[] { "Audio 1" }, MediaConverterTests.Streams(title));
            // Title 1 is only checked for an output file, not for its job details.
            Assert.True(File.Exists(Path.Combine(sFolder, "DVD - Title 1.ogg")));
        }

        Profile LoadProfile()
        {
            string profiles = Path.Combine(sFolder, "Profiles");
            Directory.CreateDirectory(profiles);
            ProfileManagerTests.WriteProfile(profiles, "ogg.xml", "OGG", "ogg");
            // Cleared so profiles loaded by earlier tests on the shared ProfileManager don't
            // remain.
            ProfileManager.Instance.Profiles.Clear();
            // "OGG" selects the profile just written as the current one, which Convert then uses.
            ProfileManager.Instance.Load(profiles, "OGG");
            return ProfileManager.Instance.CurrentProfile;
        }
    }
}
