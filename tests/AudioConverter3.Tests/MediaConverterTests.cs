/*
 * Drives MediaConverter through its Add... calls and Run, then loads each target file back as XML
 * to check the job it describes: its type, source, part, streams and filters. Each test gets a
 * fresh temporary folder holding an empty in.mp4 and an empty DVD folder. The progress, error and
 * stop events are recorded as strings in one list, so their order and count can be checked with a
 * single assert. The static helpers read a job element the same way for every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HDX4MediaConverter;
using HDX4MediaConverter2;
using Xunit;

namespace AudioConverter3.Tests
{
    /// <summary>
    /// HDX4MediaConverter.MediaConverter as the program uses it: Add..., Run, then the events and
    /// the job description that the encoder stand-in writes into each target.
    /// </summary>
    public class MediaConverterTests : IDisposable
    {
        /// <summary>
        /// The tests expect this exact string back as the text of each target's Profile element.
        /// </summary>
        const string sProfile = "<Profile Name=\"MP3\" Extension=\"mp3\" />";

        /// <summary>
        /// A new GUID per test instance gives each test its own folder, which Dispose removes with
        /// everything in it.
        /// </summary>
        readonly string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string sSource;
        readonly string sDVD;
        readonly MediaConverter mc = new MediaConverter();
        /// <summary>
        /// Holds the events in the order they were raised, one string per event.
        /// </summary>
        readonly List<string> events = new List<string>();

        public MediaConverterTests()
        {
            Directory.CreateDirectory(sFolder);
            sSource = Path.Combine(sFolder, "in.mp4");
            // An empty file is enough: the tests expect a job to be written for it, and only a
            // path that does not exist is expected to give an error.
            File.WriteAllText(sSource, "");
            sDVD = Path.Combine(sFolder, "DVD");
            Directory.CreateDirectory(sDVD);

            // Each event is flattened to one string; for example, the first of three jobs writing
            // a.mp3 gives "progress 1/3 a.mp3".
            mc.OnMediaConverterProgress += (s, e) => events.Add("progress " + e.m_lJobNumber + "/" + e.m_lJobsCount + " " + Path.GetFileName(e.m_bstrcDestFileName));
            mc.OnMediaConverterError += (s, e) => events.Add("error " + e.m_hrCode + " " + e.m_Description);
            mc.OnMediaConverterStop += (s, e) => events.Add("stop " + e.m_hrCode);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes target files and the DVD subfolder.
            Directory.Delete(sFolder, true);
        }

        internal static XElement Target(string folder, string name)
        {
            // Each target is expected to hold an XML job description rather than encoded media, so
            // it is loaded back as an XElement.
            return XElement.Load(Path.Combine(folder, name));
        }

        XElement Target(string name)
        {
            return Target(sFolder, name);
        }

        internal static string[] Streams(XElement job)
        {
            // Gives one "Kind Index" string per direct Stream child, in document order, such as
            // "Video 0" or "Audio 1".
            return job.Elements("Stream").Select(s => (string)s.Attribute("Kind") + " " + (string)s.Attribute("Index")).ToArray();
        }

        static EBEProcessingFilterType FilterType(XElement filter)
        {
            // Parses the Type attribute by enum name; a name outside the enum throws
            // ArgumentException and fails the test.
            return (EBEProcessingFilterType)Enum.Parse(typeof(EBEProcessingFilterType), (string)filter.Attribute("Type"));
        }

        internal static EBEProcessingFilterType[] Filters(XElement job)
        {
            // Descendants finds Filter elements at any depth, in document order, which is the
            // order the tests assert.
            return job.Descendants("Filter").Select(FilterType).ToArray();
        }

        internal static XElement Zone(XElement job, EBEProcessingFilterType type)
        {
            // Single throws if the type occurs zero or several times, so each use of Zone also
            // checks that the filter is written exactly once.
            return job.Descendants("Filter").Single(f => FilterType(f) == type).Element("Zone");
        }

        static string Part(XElement job)
        {
            // For example, Start 0 and Stop -1 give "0..-1", which the tests expect for a job with
            // no cut.
            return (string)job.Attribute("Start") + ".." + (string)job.Attribute("Stop");
        }

        void AddAudioFile(string input, string name, string extension, double cutstart, double cutstop)
        {
            // Fixes the profile, the metadata and the output folder, so a test sets only the
            // input, the name, the extension and the cut.
            mc.AddAudioFile(input, name, sFolder, extension, sProfile, "title", "artist", "album", "comment", cutstart, cutstop);
        }

        #region jobs

        [Fact]
        public void VideoFile_PlainJobIsWrittenToItsTarget()
        {
            // With every optional argument zero, false or null, the job is expected to carry no
            // filter and only the Video 0 and Audio 0 streams.
            mc.AddVideoFile(sSource, "clip", sFolder, "mp4", sProfile, 0, 0, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            mc.Run();

            XElement job = Target("clip.mp4");
            Assert.Equal("File", (string)job.Attribute("Type"));
            Assert.Equal(sSource, (string)job.Attribute("Source"));
            Assert.Equal(sProfile, (string)job.Element("Profile"));
            Assert.Equal(new[] { "Video 0", "Audio 0" }, Streams(job));
            Assert.Empty(Filters(job));
            Assert.Equal(new[] { "progress 1/1 clip.mp4", "stop 0" }, events);
        }

        [Fact]
        public void VideoDVD_TitleWithItsLanguageAndNoSubpicture()
        {
            // Audio index 1 and subpicture -1 are expected to give Video 0 and Audio 1; the -1
            // leaves the subpicture stream out.
            mc.AddVideoDVD(sDVD, 2, sFolder, 0, -1, 1, -1, "movie", "mp4", sProfile, 0, 0, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            mc.Run();

            XElement job = Target("movie.mp4");
            Assert.Equal("DVD", (string)job.Attribute("Type"));
            Assert.Equal(sDVD, (string)job.Attribute("Source"));
            Assert.Equal("2", (string)job.Attribute("Title"));
            Assert.Equal(new[] { "Video 0", "Audio 1" }, Streams(job));
            Assert.Equal(new[] { "progress 1/1 movie.mp4", "stop 0" }, events);
        }

        [Fact]
        public void AudioFile_AudioStreamOnly()
        {
            AddAudioFile(sSource, "song", "mp3", 0, 0);
            mc.Run();

            XElement job = Target("song.mp3");
            Assert.Equal("File", (string)job.Attribute("Type"));
            Assert.Equal(sProfile, (string)job.Element("Profile"));
            Assert.Equal(new[] { "Audio 0" }, Streams(job));
            Assert.Equal("0..-1", Part(job));
        }

        [Fact]
        public void AudioDVD_TitleWithLanguageAndSubpicture()
        {
            // Unlike a video job, this is expected to have no Video stream, and subpicture 2 is
            // added beside Audio 0.
            mc.AddAudioDVD(sDVD, 1, sFolder, 0, -1, 0, 2, "track", "mp3", sProfile, 0, 0);
            mc.Run();

            XElement job = Target("track.mp3");
            Assert.Equal("DVD", (string)job.Attribute("Type"));
            Assert.Equal("1", (string)job.Attribute("Title"));
            Assert.Equal(new[] { "Audio 0", "Subpicture 2" }, Streams(job));
            Assert.Equal(new[] { "progress 1/1 track.mp3", "stop 0" }, events);
        }

        [Fact]
        public void Run_WorksTheQueueInOrderAndReportsAMissingSource()
        {
            AddAudioFile(sSource, "a", "mp3", 0, 0);
            AddAudioFile(Path.Combine(sFolder, "missing.mp3"), "b", "mp3", 0, 0);
            AddAudioFile(sSource, "c", "mp3", 0, 0);
            // The missing source gives one error and no target, yet the run goes on. The job
            // numbers still count the skipped job, so c is reported as 3/3, and a single stop ends
            // the run.
            mc.Run();

            Assert.Equal(4, events.Count);
            Assert.Equal("progress 1/3 a.mp3", events[0]);
            Assert.StartsWith("error " + CHDX4MediaConverterImpl.E_FILE_NOT_FOUND + " ", events[1]);
            Assert.Equal(new[] { "progress 3/3 c.mp3", "stop 0" }, events.Skip(2));
            Assert.False(File.Exists(Path.Combine(sFolder, "b.mp3")));
            // bErrorConvert stays set after the run, until the next Run resets it.
            Assert.True(mc.bErrorConvert);

            // The next run starts clean.
            AddAudioFile(sSource, "d", "mp3", 0, 0);
            mc.Run();
            Assert.False(mc.bErrorConvert);
        }

        [Fact]
        public void Abort_EndsTheRunAfterTheCurrentJob()
        {
            AddAudioFile(sSource, "a", "mp3", 0, 0);
            AddAudioFile(sSource, "b", "mp3", 0, 0);
            // Aborting from the first progress event lets a finish, but b is never started, and
            // the run still ends with "stop 0".
            mc.OnMediaConverterProgress += (s, e) => mc.Abort();
            mc.Run();

            Assert.True(mc.bAbortConvert);
            Assert.True(File.Exists(Path.Combine(sFolder, "a.mp3")));
            Assert.False(File.Exists(Path.Combine(sFolder, "b.mp3")));
            Assert.Equal(new[] { "progress 1/2 a.mp3", "stop 0" }, events);

            // A later Run is expected to reset bAbortConvert.
            mc.Run();
            Assert.False(mc.bAbortConvert);
        }

        #endregion

        #region rules

        [Fact]
        public void OutputName_TakesTheFirstFreeNumber()
        {
            // song.mp3 and song 1.mp3 already exist, so the first job takes song 2. The second job
            // sees song 2 reserved and takes song 3. The existing files are left unchanged.
            File.WriteAllText(Path.Combine(sFolder, "song.mp3"), "old");
            File.WriteAllText(Path.Combine(sFolder, "song 1.mp3"), "old");
            AddAudioFile(sSource, "song", "mp3", 0, 0);
            // A job queued before: its target is taken too.
            AddAudioFile(sSource, "song", "mp3", 0, 0);
            mc.Run();

            Assert.Equal("old", File.ReadAllText(Path.Combine(sFolder, "song.mp3")));
            Assert.Equal(sSource, (string)Target("song 2.mp3").Attribute("Source"));
            Assert.Equal(sSource, (string)Target("song 3.mp3").Attribute("Source"));
        }

        [Fact]
        public void Cut_IsUsedOnlyWhenItEndsAfterItsStart()
        {
            // A cut from 10 to 5 ends before it starts, so the tests expect it to be dropped in
            // favour of the whole-file part "0..-1".
            AddAudioFile(sSource, "valid", "mp3", 5, 10);
            AddAudioFile(sSource, "reversed", "mp3", 10, 5);
            mc.Run();

            Assert.Equal("5..10", Part(Target("valid.mp3")));
            Assert.Equal("0..-1", Part(Target("reversed.mp3")));
        }

        [Fact]
        public void Video3D_NeutralEnhancerThen3DFilterAndItsFeatureCountRules()
        {
            // 3D wins over the enhancer, stabilisation and rotation asked for beside it.
            mc.AddVideoFile(sSource, "deep", sFolder, "mp4", sProfile, 0, 0, true, 5, true, 90, 3, 2, "id", true, 2, true, 1, 12, 1, false);
            // The tests expect FeatureCount 0 for deep and 64 for flat. In deep, the enhancer is
            // written neutral (no colour balance, strength 0) although strength 5 was asked for.
            mc.AddVideoFile(sSource, "flat", sFolder, "mp4", sProfile, 0, 0, false, 0, false, 0, 0, 0, null, true, 1, false, 0, 10, 1, false);
            mc.Run();

            XElement deep = Target("deep.mp4");
            // The enhancer comes before the 3D filter, and the asked-for stabilisation and rotator
            // are absent.
            Assert.Equal(new[] { EBEProcessingFilterType.ebepfVideoEnhancer, EBEProcessingFilterType.ebepfVideo3D }, Filters(deep));
            XElement enhancer = Zone(deep, EBEProcessingFilterType.ebepfVideoEnhancer);
            Assert.Equal("false", (string)enhancer.Attribute("AutoColorBalance"));
            Assert.Equal("0", (string)enhancer.Attribute("EnhancementStrength"));
            XElement filter3D = Zone(deep, EBEProcessingFilterType.ebepfVideo3D);
            Assert.Equal("2", (string)filter3D.Attribute("Mode3D"));
            Assert.Equal("true", (string)filter3D.Attribute("Flip"));
            Assert.Equal("0", (string)filter3D.Attribute("FeatureCount"));
            Assert.Equal(new[] { "Video 0", "Audio 0" }, Streams(deep));

            Assert.Equal("64", (string)Zone(Target("flat.mp4"), EBEProcessingFilterType.ebepfVideo3D).Attribute("FeatureCount"));
        }

        [Fact]
        public void VideoEnhancer_WithStabilisationAndRotation()
        {
            mc.AddVideoFile(sSource, "steady", sFolder, "mp4", sProfile, 2, 8, true, 7, true, -90, 3, 2, "s1", false, 0, false, 0, 0, 0, false);
            mc.Run();

            XElement job = Target("steady.mp4");
            // The cut 2..8 is kept because it ends after its start.
            Assert.Equal("2..8", Part(job));
            Assert.Equal(new[] { EBEProcessingFilterType.ebepfVideoEnhancer, EBEProcessingFilterType.ebepfVideoStabilisation, EBEProcessingFilterType.ebepfVideoRotator }, Filters(job));
            XElement enhancer = Zone(job, EBEProcessingFilterType.ebepfVideoEnhancer);
            Assert.Equal("true", (string)enhancer.Attribute("AutoColorBalance"));
            Assert.Equal("7", (string)enhancer.Attribute("EnhancementStrength"));
            XElement stab = Zone(job, EBEProcessingFilterType.ebepfVideoStabilisation);
            Assert.Equal("true", (string)stab.Attribute("SecondPass"));
            Assert.Equal("2", (string)stab.Attribute("LopassStrength"));
            Assert.EndsWith("s1", (string)stab.Attribute("TempPath"));
            // A rotation of -90 is expected as ebepfrmCR.
            Assert.Equal(EBEPFRotationMode.ebepfrmCR, Enum.Parse(typeof(EBEPFRotationMode), (string)Zone(job, EBEProcessingFilterType.ebepfVideoRotator).Attribute("RotationMode")));
            Assert.Equal(new[] { "Video 0", "Audio 0" }, Streams(job));
        }

        [Fact]
        public void StabilisationPass1_VideoOnlyNeutralEnhancerNoRotationLogsInAppData()
        {
            // A first stabilisation pass is expected to carry only Video 0, an enhancer at
            // strength 0 although 7 was asked for, and no rotator.
            mc.AddVideoDVD(sDVD, 0, sFolder, 0, -1, 0, 1, "pass1", "mp4", sProfile, 0, 0, true, 7, true, 90, 2, 1, "p1", false, 0, false, 0, 0, 0, false);
            mc.Run();

            XElement job = Target("pass1.mp4");
            Assert.Equal(new[] { EBEProcessingFilterType.ebepfVideoEnhancer, EBEProcessingFilterType.ebepfVideoStabilisation }, Filters(job));
            Assert.Equal("0", (string)Zone(job, EBEProcessingFilterType.ebepfVideoEnhancer).Attribute("EnhancementStrength"));
            XElement stab = Zone(job, EBEProcessingFilterType.ebepfVideoStabilisation);
            Assert.Equal("false", (string)stab.Attribute("SecondPass"));
            // The test expects the run itself to create this Logs subfolder under the user's
            // application data.
            string sLogs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralbevel Media", "Ralbevel", "Logs", "p1");
            Assert.Equal(sLogs, (string)stab.Attribute("TempPath"));
            Assert.True(Directory.Exists(sLogs));
            Assert.Equal(new[] { "Video 0" }, Streams(job));
        }

        [Fact]
        public void CDTrack_NumberFromTheNameZeroBasedOrAnError()
        {
            // Track05 is expected to become track 4: the number after "Track" made zero-based.
            string sTrack = Path.Combine(sFolder, "Track05.cda");
            File.WriteAllText(sTrack, "");
            AddAudioFile(sTrack, "five", "mp3", 0, 0);
            mc.Run();

            XElement job = Target("five.mp3");
            Assert.Equal("AudioCD", (string)job.Attribute("Type"));
            Assert.Equal("4", (string)job.Attribute("Track"));

            // A name without a number already fails in the Add call, before any Run.
            Assert.Throws<FormatException>(() => AddAudioFile(Path.Combine(sFolder, "TrackAB.cda"), "bad", "mp3", 0, 0));
        }

        [Fact]
        public void Ringtone_FileIsCutTo30SecondsFromTheStartDVDKeepsItsStart()
        {
            // For m4r, the file job is expected to be cut to 0..30 whatever the asked 40..100. The
            // DVD job keeps its start of 100 and ends 30 seconds later.
            AddAudioFile(sSource, "file", "m4r", 40, 100);
            mc.AddAudioDVD(sDVD, 1, sFolder, 0, -1, 0, -1, "dvd", "m4r", sProfile, 100, 200);
            mc.Run();

            Assert.Equal("0..30", Part(Target("file.m4r")));
            Assert.Equal("100..130", Part(Target("dvd.m4r")));
        }

        [Fact]
        public void EncRunFailing_ErrorWithCode0ThenStopWith0()
        {
            // A throwing start handler is expected to be reported as error 0 with the exception's
            // message, followed by stop 0.
            mc.OnMediaConverterStart += (s, e) => { throw new InvalidOperationException("boom"); };
            mc.Run();

            Assert.Equal(new[] { "error 0 boom", "stop 0" }, events);
            Assert.True(mc.bErrorConvert);
        }

        #endregion
    }
}
