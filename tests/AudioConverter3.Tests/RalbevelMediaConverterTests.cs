/*
 * Tests for the aliased MediaConverter, each run in its own temporary folder, which the
 * constructor creates and Dispose deletes. The first test queues a video job with enhancer and
 * rotator settings and an audio DVD job whose source is missing, then calls Run. It checks the
 * video job that the MediaConverterTests helpers read from the folder and the order of the events
 * raised. The second test shows that jobs with an empty profile are rejected as they are added,
 * with no Run call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using HDX4MediaConverter2;
using Xunit;
using RalbevelMediaConverter = Ralbevel.Util.MediaConverter;

namespace AudioConverter3.Tests
{
    public class RalbevelMediaConverterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps test folders apart, and xUnit builds a fresh instance for
        /// every test, so no two tests share one.
        /// </summary>
        readonly string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public RalbevelMediaConverterTests()
        {
            Directory.CreateDirectory(sFolder);
        }

        public void Dispose()
        {
            // Recursive, so any output the converter wrote into the folder goes with it.
            Directory.Delete(sFolder, true);
        }

        [Fact]
        public void EnhancedVideoAndAudioDVD_AreQueuedRunAndReported()
        {
            string sSource = Path.Combine(sFolder, "in.mp4");
            // An empty file is enough: the source only has to exist.
            File.WriteAllText(sSource, "");
            List<string> events = new List<string>();
            RalbevelMediaConverter mc = new RalbevelMediaConverter();
            mc.OnMediaConverterProgress += (s, e) => events.Add("progress " + Path.GetFileName(e.m_bstrcDestFileName));
            mc.OnMediaConverterError += (s, e) => events.Add("error " + e.m_hrCode);
            mc.OnMediaConverterStop += (s, e) => events.Add("stop " + e.m_hrCode);

            // The true, 3 and 180 among these arguments are the values the assertions below read
            // back as EnhancementStrength and RotationMode.
            mc.AddVideoFile(sSource, "clip", sFolder, "mp4", "profile", 0, 0, true, 3, false, 180, false, 0, false, 0, 0, 0, false);
            // The NO_DVD folder is never created, so this job is expected to fail with
            // E_FILE_NOT_FOUND during Run.
            mc.AddAudioDVD(Path.Combine(sFolder, "NO_DVD"), 1, sFolder, 0, -1, 0, -1, "dvd", "mp3", "profile", 0, 0);
            mc.Run();

            // Target fetches the job recorded for the destination clip.mp4 in the folder.
            XElement job = MediaConverterTests.Target(sFolder, "clip.mp4");
            // The filters must appear in this order, enhancer before rotator.
            Assert.Equal(new[] { EBEProcessingFilterType.ebepfVideoEnhancer, EBEProcessingFilterType.ebepfVideoRotator }, MediaConverterTests.Filters(job));
            Assert.Equal("3", (string)MediaConverterTests.Zone(job, EBEProcessingFilterType.ebepfVideoEnhancer).Attribute("EnhancementStrength"));
            // Enum.Parse accepts either the member's name or its number, so either form of the
            // attribute passes.
            Assert.Equal(EBEPFRotationMode.EPFRM_Rotate180, Enum.Parse(typeof(EBEPFRotationMode), (string)MediaConverterTests.Zone(job, EBEProcessingFilterType.ebepfVideoRotator).Attribute("RotationMode")));
            Assert.Equal(new[] { "Video 0", "Audio 0" }, MediaConverterTests.Streams(job));
            // Exact sequence: progress for the video job, then the DVD error, then one stop with
            // code 0 even though a job failed.
            Assert.Equal(new[] { "progress clip.mp4", "error " + CHDX4MediaConverterImpl.E_FILE_NOT_FOUND, "stop 0" }, events);
            Assert.True(mc.bErrorConvert);
        }

        [Fact]
        public void JobsTheEncoderRejects_AreReportedAsErrors()
        {
            string sSource = Path.Combine(sFolder, "in.mp4");
            File.WriteAllText(sSource, "");
            List<string> errors = new List<string>();
            RalbevelMediaConverter mc = new RalbevelMediaConverter();
            mc.OnMediaConverterError += (s, e) => errors.Add(e.m_hrCode + " " + e.m_Description);

            // No profile: the encoder refuses each plain job.
            mc.AddVideoFile(sSource, "clip", sFolder, "mp4", "", 0, 0, false, 0, false, 0, false, 0, false, 0, 0, 0, false);
            mc.AddVideoDVD(sFolder, 1, sFolder, 0, -1, 0, -1, "title", "mp4", "", 0, 0, false, 0, false, 0, false, 0, false, 0, 0, 0, false);
            mc.AddAudioFile(sSource, "song", sFolder, "mp3", "", "title", "artist", "album", "comment", 0, 0);
            mc.AddAudioDVD(sFolder, 1, sFolder, 0, -1, 0, -1, "track", "mp3", "", 0, 0);

            // Four errors with no Run: each Add call reports its rejection at once, one per job.
            Assert.Equal(4, errors.Count);
            // The code is 0; the reason is only in the description.
            Assert.All(errors, e => Assert.Equal("0 The job has no profile.", e));
            Assert.True(mc.bErrorConvert);
        }
    }
}
