/*
 * Builds conversion jobs for video files, DVD titles, audio files and DVD audio, queues them on
 * one batch encoder, and then runs or stops that encoder while relaying its callbacks as events of
 * this class. Each Add method first picks a free output name by checking both the disk and the set
 * of targets queued since the last Run. It then chooses a job form: the simpler job object is
 * handed to the encoder directly, while jobs with an enhancer, rotator or 2D-to-3D filter chain
 * are built as a second job type, serialized and queued as XML. Run resets the abort and error
 * flags and clears the reserved names before starting the encoder; Abort sets the abort flag and
 * asks the encoder to stop. Encoder start, progress, stop and error callbacks are wrapped in
 * event-argument objects and raised to subscribers, and every call to the error handler also sets
 * the error flag.
 */
using HDX4MediaConverter;
using HDX4MediaConverter2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ralbevel.Util
{
    public partial class MediaConverter
    {
        #region private members

        /// <summary>
        /// The single encoder that every Add method queues into and that Run and Abort drive; the
        /// constructor creates it and wires its callbacks before any other member can use it.
        /// </summary>
        private CHDX4MediaConverterImpl oBatchEncoder = null;

        /// <summary>
        /// The targets of the jobs queued since the last Run, which are not on disk yet.
        /// </summary>
        private HashSet<string> oQueuedTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region conversion state
        /// <summary>
        /// Set true by Abort and reset to false at the start of each Run.
        /// </summary>
        public bool bAbortConvert;
        /// <summary>
        /// Set true by OnBatchEncoderError and reset to false at the start of each Run, so errors
        /// reported while jobs were being queued are cleared by that reset and only errors from Run
        /// onward remain visible afterwards.
        /// </summary>
        public bool bErrorConvert;
        #endregion
        #region current job

        public string sCurrentInputFile;
        public int iCurrentConvertIndex;
        #endregion
        #region public members

        #region constructor

        /// <summary>
        /// Each instance owns its own encoder, and creating it here means jobs can be queued right
        /// after construction.
        /// </summary>
        public MediaConverter()
        {
            InitializeBatchEncoder();
        }

        /// <summary>
        /// Attaches the four private handlers to the encoder's start, progress, stop and error
        /// callbacks; they forward encoder activity to this class's public events, so they must be
        /// in place before Run.
        /// </summary>
        private void InitializeBatchEncoder()
        {
            oBatchEncoder = new CHDX4MediaConverterImpl();
            oBatchEncoder.OnEncStart += OnBatchEncoderStart;
            oBatchEncoder.OnEncProgress += OnBatchEncoderProgress;
            oBatchEncoder.OnEncStop += OnBatchEncoderStop;
            oBatchEncoder.OnEncError += OnBatchEncoderError;
        }
        #endregion

        #region other methods

        // adding video files to be converted
        public void AddVideoFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle, bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // target
            string outputfile = System.IO.Path.Combine(outputpath, filename + "." + fileextension);
            // The output name is chosen uniquely at queue time: "name.ext", then "name 1.ext",
            // "name 2.ext" and so on until neither a file nor a job queued before has it.
            FileInfo f = new FileInfo(outputfile);

            // i is the numeric suffix: with clip.mp4 on disk and clip 1.mp4 already queued, the
            // loop rejects clip.mp4, then clip 1.mp4, and stops at clip 2.mp4. The set compares
            // names ignoring case, so Clip.MP4 and clip.mp4 count as the same queued target.
            int i = 0;
            // The loop ends at the first free number.
            while (f.Exists == true || oQueuedTargets.Contains(outputfile))
            {
                i++;
                outputfile = System.IO.Path.Combine(outputpath, filename + " " + i + "." + fileextension);
                f = new FileInfo(outputfile);
            }
            // Reserving the name at once makes a second Add call with the same filename in the
            // same batch get the next number, even though the first file does not exist until the
            // encoder writes it. The name stays reserved even if building the job below throws.
            oQueuedTargets.Add(outputfile);

            // source
            double start = 0.0;
            // These defaults are used when no valid cut is given, and both job forms below receive
            // the same pair.
            double stop = -1.0;

            // A cut is used only when its end is positive and after its start: cutstart 10 with
            // cutstop 25 gives 10 to 25, while cutstop 0, or cutstart 30 with cutstop 20, leaves
            // 0.0 and -1.0.
            if (cutstop > 0.0 && cutstop - cutstart > 0.0)
            {
                start = cutstart;
                stop = cutstop;
            }

            // There are three job forms: with neither enhancement nor 3D the simpler job object is
            // queued directly; otherwise the second job type with a video processor chain is built
            // and queued as XML. When both b2Dto3D and bEnhance are true, the 3D branch is taken.
            if (!bEnhance && !b2Dto3D)
            {
                // basic convert
                // create new file job from scratch
                CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();

                // set job's profile before creating job: this must be done before other settings
                job.SetProfile(profilestring);

                // file to file job
                job.CreateFileJob(outputfile, inputfile, start, stop);

                // add video stream
                job.AddVideoStream(0, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

                // add audio stream
                job.AddAudioStream(0, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

                // add job to batch encoder
                try
                {
                    // Only this form catches a queuing failure and reports it through
                    // OnBatchEncoderError, which sets bErrorConvert and raises the error event
                    // with code 0; in the XML branches below, an exception from AddJobXML reaches
                    // the caller instead.
                    oBatchEncoder.AddJob(job);
                }
                catch (System.Exception e)
                {
                    OnBatchEncoderError(0, e.Message);
                }
            }
            else
            {

                // The 3D path does not use bEnhance, iEnhanceLevel, bAutoColor or iAngle: its
                // enhancer is fixed at no auto color and strength 0, and no rotator is added.
                if (b2Dto3D)
                {
                    // 3D conversion
                    CHDX4MediaConverterJob2Impl job = new CHDX4MediaConverterJob2Impl();
                    // This job type takes only the source at creation and receives profile, target
                    // name and part range through separate calls afterwards; the profile is loaded
                    // after CreateFileJob here, whereas the simpler job gets it before
                    // CreateFileJob.
                    job.CreateFileJob(inputfile);
                    job.LoadProfile(profilestring);
                    job.SetTargetFileName(outputfile);
                    job.SelectPart(start, stop);

                    // The manager creates the video processor and each filter; this branch adds
                    // the enhancer first and the 3D filter second.
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManager mpmgr = new HDX4MediaConverter2.HDX4MediaConverterProcessorManager();
                    HDX4MediaConverter2.IHDX4MediaConverterProcessorJob processor;
                    mpmgr.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EPROCTYPE_VIDEO_STREAM, out processor);

                    // setting the enhancer parameters as they were not passable directly to the 3D-filter!!!
                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter;
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_ENHANCER, out filter);

                    String displayName, description;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType;
                    filter.GetDescription(out displayName, out description, out filterType);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones;
                    filter.GetSettingsZones(out zones);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone;
                    // Each filter's settings live in a zone; one zone is added with both arguments
                    // 0 and then cast to the filter-specific settings interface.
                    zones.AddZone(0, 0, out zone);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID;
                    zone.GetID(out zoneID);
                    // If the zone object does not implement the enhancer settings interface, this
                    // cast throws InvalidCastException and the Add call ends with no job queued.
                    HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings enhancerSettings = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)zone;
                    enhancerSettings.SetAutoColorBalance(false);
                    enhancerSettings.SetEnhancementStrength(0);

                    processor.AddFilter(filter);

                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter1;
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_3DFILTER, out filter1);

                    String displayName1, description1;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType1;
                    filter1.GetDescription(out displayName1, out description1, out filterType1);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones1;
                    filter1.GetSettingsZones(out zones1);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone1;
                    zones1.AddZone(0, 0, out zone1);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID1;
                    zone1.GetID(out zoneID1);
                    HDX4MediaConverter2.IHDX4MCFVideo3DSettings video3DSettings = (HDX4MediaConverter2.IHDX4MCFVideo3DSettings)zone1;
                    // i3DMode is cast straight to the enum without any check that the value is
                    // defined, so the caller must pass the enum's numeric value.
                    video3DSettings.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)i3DMode);
                    video3DSettings.SetFlip(b3DFlip);
                    video3DSettings.SetBrightness(i3DBrightness);
                    video3DSettings.SetDepthEffect(i3DDepth);
                    video3DSettings.SetFrameOffset(i3DFrames);
                    // The feature count starts at 64 and drops to 0 if any of the three checks
                    // below holds: b3DNoFlow set, a frame offset above 1, or a depth outside -10
                    // to 10. Depth 12 with offset 1 gives 0, while depth 5, offset 1 and flow on
                    // keep 64.
                    video3DSettings.SetFeatureCount(64);
                    if (b3DNoFlow) video3DSettings.SetFeatureCount(0);
                    if (i3DFrames > 1) video3DSettings.SetFeatureCount(0);                // higher frame offsets are calculated from backprojection
                    if ((i3DDepth < -10) || (i3DDepth > 10)) video3DSettings.SetFeatureCount(0); // depth effect values > 10 are calculated from backprojection

                    processor.AddFilter(filter1);

                    // The processor chain is attached to video stream index 0, and audio stream
                    // index 0 is added with no processor.
                    job.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, processor);
                    job.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);
                    string s;
                    // The finished job is serialized to an XML string, and the encoder receives
                    // that string rather than the job object.
                    job.Get(out s);
                    oBatchEncoder.AddJobXML(s);
                }
                else
                {
                    // basic conversion with enhancer
                    // create new file job from scratch
                    CHDX4MediaConverterJob2Impl job = new CHDX4MediaConverterJob2Impl();

                    // file to file job
                    job.CreateFileJob(inputfile);

                    // set job's profile before creating job: this must be done before other settings
                    job.LoadProfile(profilestring);

                    // target
                    job.SetTargetFileName(outputfile);

                    // part selection
                    job.SelectPart(start, stop);

                    // processor chain
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManager mpmgr = new HDX4MediaConverter2.HDX4MediaConverterProcessorManager();
                    HDX4MediaConverter2.IHDX4MediaConverterProcessorJob processor;
                    // The processor is created for a video stream, matching the AddVideoStream
                    // call that later receives it.
                    mpmgr.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EPROCTYPE_VIDEO_STREAM, out processor);

                    // setting the enhancer parameters
                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter;
                    // Unlike the 3D path, the enhancer here takes the caller's auto-color flag and
                    // level.
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_ENHANCER, out filter);

                    String displayName, description;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType;
                    filter.GetDescription(out displayName, out description, out filterType);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones;
                    filter.GetSettingsZones(out zones);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone;
                    zones.AddZone(0, 0, out zone);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID;
                    zone.GetID(out zoneID);
                    HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings enhancerSettings = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)zone;
                    enhancerSettings.SetAutoColorBalance(bAutoColor);
                    // The cast to uint keeps non-negative levels unchanged, but a negative int
                    // wraps; for example, -1 becomes 4294967295.
                    enhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);

                    processor.AddFilter(filter);

                    // setting the rotation parameters
                    if (iAngle != 0)
                    {
                        HDX4MediaConverter2.IHDX4MediaConverterFilter filter1;
                        // The rotator is added after the enhancer only for a nonzero angle, so a
                        // zero angle leaves a chain with the enhancer alone.
                        mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_VIDEOROTATOR, out filter1);

                        String displayName1, description1;
                        HDX4MediaConverter2.EBEProcessingFilterType filterType1;
                        filter1.GetDescription(out displayName1, out description1, out filterType1);
                        HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones1;
                        filter1.GetSettingsZones(out zones1);
                        HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone1;
                        zones1.AddZone(0, 0, out zone1);
                        HDX4MediaConverter2.EBEProcessingFilterType zoneID1;
                        zone1.GetID(out zoneID1);
                        HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings rotatorSettings = (HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings)zone1;
                        // Angles 90 and -270 map to Rotate90, -90 and 270 to Rotate270, and 180
                        // and -180 to Rotate180, all with zoom placement. Any other nonzero angle,
                        // such as 45 or 360, still adds the rotator filter, but none of these
                        // calls sets its mode.
                        if ((iAngle == 90) || (iAngle == -270))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate90, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }
                        if ((iAngle == -90) || (iAngle == 270))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate270, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }
                        if ((iAngle == -180) || (iAngle == 180))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate180, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }

                        processor.AddFilter(filter1);
                    }

                    // As in the 3D form, the chain goes on video stream index 0, and audio stream
                    // index 0 is passed with no processor.
                    job.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, processor);
                    job.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);
                    string s;
                    job.Get(out s);
                    oBatchEncoder.AddJobXML(s);
                }
            }
        }

        // adding dvd titles to be converted
        public void AddVideoDVD(string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle, bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // target
            string outputfile = System.IO.Path.Combine(outputpath, filename + "." + fileextension);
            // The name is chosen as in AddVideoFile: the first of name.ext, name 1.ext, name 2.ext
            // and so on that is neither on disk nor queued since the last Run is taken and
            // reserved.
            FileInfo f = new FileInfo(outputfile);

            int i = 0;
            while (f.Exists == true || oQueuedTargets.Contains(outputfile))
            {
                i++;
                outputfile = System.IO.Path.Combine(outputpath, filename + " " + i + "." + fileextension);
                f = new FileInfo(outputfile);
            }
            oQueuedTargets.Add(outputfile);

            // source
            double istart = start;
            // Unlike AddVideoFile, the range without a cut is the start and stop passed by the
            // caller rather than 0.0 and -1.0; a valid cut replaces both values.
            double istop = stop;

            if (cutstop > 0.0 && cutstop - cutstart > 0.0)
            {
                istart = cutstart;
                istop = cutstop;
            }



            // The same three forms as in AddVideoFile apply, with a DVD title as the source; the
            // 3D branch again wins when both flags are set.
            if (!bEnhance && !b2Dto3D)
            {
                // basic convert
                // create new DVD job from scratch
                CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();

                // set job's profile before creating job: this must be done before other settings
                job.SetProfile(profilestring);

                // DVD to file job
                job.CreateDVDJob(outputfile, inputpath, title, istart, istop);

                // add video stream
                job.AddVideoStream(0, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);
                // add audio stream
                if (langIndex >= 0) job.AddAudioStream(langIndex, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

                // add subpicture stream
                if (subpicIndex >= 0) job.AddSubpictureStream(subpicIndex, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

                // add job to batch encoder
                try
                {
                    // A negative langIndex or subpicIndex above leaves that stream out of the job;
                    // queuing errors are reported here with code 0, as in AddVideoFile.
                    oBatchEncoder.AddJob(job);
                }
                catch (System.Exception e)
                {
                    OnBatchEncoderError(0, e.Message);
                }
            }
            else
            {
                if (b2Dto3D)
                {
                    // 3D conversion
                    CHDX4MediaConverterJob2Impl job = new CHDX4MediaConverterJob2Impl();
                    // CreateDVDJob here takes only the DVD path and title; the range is applied by
                    // SelectPart after the profile and target are set.
                    job.CreateDVDJob(inputpath, title);
                    job.LoadProfile(profilestring);
                    job.SetTargetFileName(outputfile);
                    job.SelectPart(istart, istop);

                    HDX4MediaConverter2.HDX4MediaConverterProcessorManager mpmgr = new HDX4MediaConverter2.HDX4MediaConverterProcessorManager();
                    HDX4MediaConverter2.IHDX4MediaConverterProcessorJob processor;
                    mpmgr.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EPROCTYPE_VIDEO_STREAM, out processor);

                    // setting the enhancer parameters as they were not passable directly to the 3D-filter!!!
                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter;
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_ENHANCER, out filter);

                    String displayName, description;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType;
                    filter.GetDescription(out displayName, out description, out filterType);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones;
                    filter.GetSettingsZones(out zones);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone;
                    zones.AddZone(0, 0, out zone);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID;
                    zone.GetID(out zoneID);
                    HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings enhancerSettings = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)zone;
                    enhancerSettings.SetAutoColorBalance(false);
                    enhancerSettings.SetEnhancementStrength(0);

                    processor.AddFilter(filter);

                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter1;
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_3DFILTER, out filter1);

                    String displayName1, description1;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType1;
                    filter1.GetDescription(out displayName1, out description1, out filterType1);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones1;
                    filter1.GetSettingsZones(out zones1);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone1;
                    zones1.AddZone(0, 0, out zone1);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID1;
                    zone1.GetID(out zoneID1);
                    // This filter is configured exactly as in the 3D branch of AddVideoFile,
                    // including the same rules for the feature count.
                    HDX4MediaConverter2.IHDX4MCFVideo3DSettings video3DSettings = (HDX4MediaConverter2.IHDX4MCFVideo3DSettings)zone1;
                    video3DSettings.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)i3DMode);
                    video3DSettings.SetFlip(b3DFlip);
                    video3DSettings.SetBrightness(i3DBrightness);
                    video3DSettings.SetDepthEffect(i3DDepth);
                    video3DSettings.SetFrameOffset(i3DFrames);
                    video3DSettings.SetFeatureCount(64);
                    if (b3DNoFlow) video3DSettings.SetFeatureCount(0);
                    if (i3DFrames > 1) video3DSettings.SetFeatureCount(0);                // higher frame offsets are calculated from backprojection
                    if ((i3DDepth < -10) || (i3DDepth > 10)) video3DSettings.SetFeatureCount(0); // depth effect values > 10 are calculated from backprojection

                    processor.AddFilter(filter1);

                    // Only video stream index 0 receives the processor chain; the audio and
                    // subpicture streams below get no processor.
                    job.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, processor);

                    // add audio stream
                    if (langIndex >= 0) job.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);

                    // add subpicture stream
                    if (subpicIndex >= 0) job.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);

                    // add job to batch encoder
                    string s;
                    // The serialized XML is queued without a try block, so a failure here
                    // propagates to the caller instead of raising the error event.
                    job.Get(out s);
                    oBatchEncoder.AddJobXML(s);
                }
                else
                {
                    // basic conversion with enhancer
                    // create new DVD job from scratch
                    CHDX4MediaConverterJob2Impl job = new CHDX4MediaConverterJob2Impl();

                    // DVD to other job
                    job.CreateDVDJob(inputpath, title);

                    // set job's profile before creating job: this must be done before other settings
                    job.LoadProfile(profilestring);

                    // target
                    job.SetTargetFileName(outputfile);

                    // part selection
                    job.SelectPart(istart, istop);

                    // processor chain
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManager mpmgr = new HDX4MediaConverter2.HDX4MediaConverterProcessorManager();
                    HDX4MediaConverter2.IHDX4MediaConverterProcessorJob processor;
                    // This branch builds the same enhancer-then-optional-rotator chain as the
                    // enhancer branch of AddVideoFile, using the caller's auto-color flag, level
                    // and angle.
                    mpmgr.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EPROCTYPE_VIDEO_STREAM, out processor);

                    // setting the enhancer parameters
                    HDX4MediaConverter2.IHDX4MediaConverterFilter filter;
                    mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_ENHANCER, out filter);

                    String displayName, description;
                    HDX4MediaConverter2.EBEProcessingFilterType filterType;
                    filter.GetDescription(out displayName, out description, out filterType);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones;
                    filter.GetSettingsZones(out zones);
                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone;
                    zones.AddZone(0, 0, out zone);
                    HDX4MediaConverter2.EBEProcessingFilterType zoneID;
                    zone.GetID(out zoneID);
                    HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings enhancerSettings = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)zone;
                    enhancerSettings.SetAutoColorBalance(bAutoColor);
                    // A negative level wraps through the uint cast here just as in AddVideoFile.
                    enhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);

                    processor.AddFilter(filter);

                    // setting the rotation parameters
                    if (iAngle != 0)
                    {
                        HDX4MediaConverter2.IHDX4MediaConverterFilter filter1;
                        mpmgr.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBE_FILTERID_VIDEOROTATOR, out filter1);

                        String displayName1, description1;
                        HDX4MediaConverter2.EBEProcessingFilterType filterType1;
                        filter1.GetDescription(out displayName1, out description1, out filterType1);
                        HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones zones1;
                        filter1.GetSettingsZones(out zones1);
                        HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings zone1;
                        zones1.AddZone(0, 0, out zone1);
                        HDX4MediaConverter2.EBEProcessingFilterType zoneID1;
                        zone1.GetID(out zoneID1);
                        // The angle-to-mode mapping below matches AddVideoFile; nonzero angles
                        // outside it add the filter without setting a mode.
                        HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings rotatorSettings = (HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings)zone1;
                        if ((iAngle == 90) || (iAngle == -270))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate90, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }
                        if ((iAngle == -90) || (iAngle == 270))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate270, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }
                        if ((iAngle == -180) || (iAngle == 180))
                        {
                            rotatorSettings.SetRotationMode(HDX4MediaConverter2.EBEPFRotationMode.EPFRM_Rotate180, HDX4MediaConverter2.EBEPFRotationPlacingMode.EPFRRM_Zoom);
                        }

                        processor.AddFilter(filter1);
                    }

                    // In both DVD XML forms, audio and subpicture streams are selected with
                    // EBE_STRM_IDTYPE_ID and cast to uint, while the simple form passes them with
                    // EBE_STRM_IDTYPE_INDEX. A negative value still skips the stream because the
                    // check runs before the cast.
                    job.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, processor);

                    // add audio stream
                    if (langIndex >= 0) job.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);

                    // add subpicture stream
                    if (subpicIndex >= 0) job.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.EBE_STRM_IDTYPE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBE_STREAM_MODE_BASIC, null);

                    // add job to batch encoder
                    string s;
                    job.Get(out s);
                    // The encoder receives the job as an XML string, the same way as in the 3D
                    // branch.
                    oBatchEncoder.AddJobXML(s);
                }
            }
        }

        // adding audio files to be converted
        public void AddAudioFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring, string metatitle, string metaartist, string metaalbum, string metacomment, double startCut, double stopCut)
        {
            // target
            string outputfile = System.IO.Path.Combine(outputpath, filename + "." + fileextension);
            // The name is chosen and reserved as in the video methods, before the profile is set
            // or the source is inspected.
            FileInfo f = new FileInfo(outputfile);

            int i = 0;
            while (f.Exists == true || oQueuedTargets.Contains(outputfile))
            {
                i++;
                outputfile = System.IO.Path.Combine(outputpath, filename + " " + i + "." + fileextension);
                f = new FileInfo(outputfile);
            }
            oQueuedTargets.Add(outputfile);

            // create new file job from scratch
            CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();

            // set job's profile before creating job: this must be done before other settings
            job.SetProfile(profilestring);

            // source
            FileInfo source = new FileInfo(inputfile);
            // Extension includes the leading dot, for example .cda. The Contains check below is
            // case-sensitive, so a file ending in .CDA goes down the file branch.
            string extension = source.Extension;

            // Final
            if (extension.Contains("cda"))
            {
                // CD input

                String strTrackCD = inputfile;
                // The track number is cut out of the path: for D:\Track05.cda, removing up to the
                // end of the last Track leaves 05.cda, and removing from the last dot leaves 05.
                // If the path has no Track, LastIndexOf returns -1 and the first four characters
                // are removed instead.
                strTrackCD = strTrackCD.Remove(0, strTrackCD.LastIndexOf("Track") + 5); // +5 = "Track".length()
                strTrackCD = strTrackCD.Remove(strTrackCD.LastIndexOf("."));
                // A remainder that is not a decimal number makes Convert.ToInt32 throw here, after
                // the output name was already reserved and before any job is queued; 05 becomes 5
                // and is passed below as 4.
                int iTrack = Convert.ToInt32(strTrackCD, 10);

                // For an m4r target, the caller's startCut and stopCut are ignored, and a fixed
                // range from 0 to 30 is used for CD tracks and files alike.
                if (fileextension.Contains("m4r"))
                {
                    // start at 0 seconds duration 30 seconds
                    job.CreateAudioCDJob(outputfile, inputfile, iTrack - 1, 0.0, 30.0);
                }
                else
                {
                    job.CreateAudioCDJob(outputfile, inputfile, iTrack - 1, startCut, stopCut); // we have to subtract 1 from Track#, CD-Tracks (CDA) are 1-based but HD4Converter needs 0-based
                }
            }
            else
            {
                // file input
                if (fileextension.Contains("m4r"))
                {
                    // The m4r file case uses the same fixed 0 to 30 range as the CD case above.
                    job.CreateFileJob(outputfile, inputfile, 0.0, 30.0);
                }
                else
                {
                    job.CreateFileJob(outputfile, inputfile, startCut, stopCut);
                }
            }

            // add audio stream
            job.AddAudioStream(0, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

            // add job to batch encoder
            try
            {
                // Only audio stream index 0 is requested, and no video stream is added for audio
                // targets. A queuing failure is reported through the error event with code 0.
                oBatchEncoder.AddJob(job);
            }
            catch (System.Exception e)
            {
                OnBatchEncoderError(0, e.Message);
            }
        }

        // adding dvd audio to be converted
        public void AddAudioDVD(string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            // target
            string outputfile = System.IO.Path.Combine(outputpath, filename + "." + fileextension);
            // The name is chosen and reserved as in the other Add methods.
            FileInfo f = new FileInfo(outputfile);

            int i = 0;
            while (f.Exists == true || oQueuedTargets.Contains(outputfile))
            {
                i++;
                outputfile = System.IO.Path.Combine(outputpath, filename + " " + i + "." + fileextension);
                f = new FileInfo(outputfile);
            }
            oQueuedTargets.Add(outputfile);

            // create new DVD job from scratch
            CHDX4MediaConverterJobImpl job = new CHDX4MediaConverterJobImpl();

            // set job's profile before creating job: this must be done before other settings
            job.SetProfile(profilestring);

            // source
            double istart = start;
            // Without a valid cut, the caller's start and stop are used; the cut rule is the same
            // as in AddVideoDVD.
            double istop = stop;

            if (cutstop > 0.0 && cutstop - cutstart > 0.0)
            {
                istart = cutstart;
                istop = cutstop;
            }

            // For an m4r target, a range longer than 30 seconds keeps its start and is shortened:
            // 100 to 200 becomes 100 to 130, while 100 to 120 stays as it is.
            if (fileextension.Contains("m4r") && istop - istart > 30.0)
            {
                istop = istart + 30.0; // keep chosen start but limit to 30 seconds for Ringtones
            }

            // DVD to file job
            job.CreateDVDJob(outputfile, inputpath, title, istart, istop);

            // add audio stream
            if (langIndex >= 0) job.AddAudioStream(langIndex, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

            // add subpicture stream
            if (subpicIndex >= 0) job.AddSubpictureStream(subpicIndex, EBEStreamIDType.EBE_STRM_IDTYPE_INDEX);

            // add job to batch encoder
            try
            {
                // A negative langIndex or subpicIndex leaves that stream out, so with both
                // negative the job has no streams added. Queuing failures are reported with code
                // 0.
                oBatchEncoder.AddJob(job);
            }
            catch (System.Exception e)
            {
                OnBatchEncoderError(0, e.Message);
            }
        }

        /// <summary>
        /// Starts processing of every job queued since the previous Run.
        /// </summary>
        public void Run()
        {
            // Both flags are cleared first, so their values after this call describe only this
            // run.
            bAbortConvert = false;
            bErrorConvert = false;
            // Clearing the reserved names means later Add calls check only the disk and jobs
            // queued after this point, so a name queued before this Run whose file is not yet
            // written can be chosen again.
            oQueuedTargets.Clear();

            try
            {
                // A failure to start is reported with code 0 through the error handler, which sets
                // bErrorConvert.
                oBatchEncoder.EncRun();
            }
            catch (System.Exception e)
            {
                OnBatchEncoderError(0, e.Message);
                // The stop event follows the error event, so subscribers see a stop even when the
                // encoder never ran.
                OnBatchEncoderStop(0);
            }
        }

        /// <summary>
        /// Requests a stop of the running batch.
        /// </summary>
        public void Abort()
        {
            // The flag is set before EncStop is called, so it is already true by the time the
            // encoder can report a stop.
            bAbortConvert = true;
            // Any exception from EncStop is swallowed, so Abort never raises the error event or
            // sets bErrorConvert.
            try { oBatchEncoder.EncStop(); }
            catch { }
        }

        #endregion

        #endregion

        #region COM helper

        /// <summary>
        /// Flags for the class-context argument of CoGetClassObject; they are single bits that
        /// combine with bitwise OR, as the last three members show.
        /// </summary>
        enum CLSCTX
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            /// <summary>
            /// 0x1 | 0x2 gives 0x3.
            /// </summary>
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            /// <summary>
            /// 0x1 | 0x4 | 0x10 gives 0x15.
            /// </summary>
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            /// <summary>
            /// 0x15 | 0x2 gives 0x17.
            /// </summary>
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// With PreserveSig set to false, the runtime turns a failing HRESULT into an exception and
        /// returns the final out interface as the method's object result.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        static extern object CoGetClassObject
        (
          [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
          [In] CLSCTX dwClsContext, IntPtr pServerInfo,
          [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Declared with an IUnknown layout, so the member order here must match the COM vtable
        /// order; reordering members would make calls hit the wrong slots.
        /// </summary>
        [ComImport(), Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic
            ([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
            [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        #endregion

        #region event handling

        #region events
        /// <summary>
        /// These events are raised only from the private handlers below, each of which checks for
        /// subscribers first, so raising with no subscribers does nothing.
        /// </summary>
        public event MediaConverterStartEventHandler OnMediaConverterStart;
        public event MediaConverterStopEventHandler OnMediaConverterStop;
        public event MediaConverterProgressEventHandler OnMediaConverterProgress;
        public event MediaConverterErrorEventHandler OnMediaConverterError;
        #endregion

        #region events and methods
        /// <summary>
        /// Wired to the encoder's start callback; it raises the start event with empty arguments.
        /// </summary>
        private void OnBatchEncoderStart()
        {
            MediaConverterStartEventArgs E = new MediaConverterStartEventArgs();
            if (OnMediaConverterStart != null)
            {
                OnMediaConverterStart(this, E);
            }
        }

        /// <summary>
        /// Called by the encoder's stop callback and also directly by Run with code 0 after a
        /// failed start; the code is passed through unchanged.
        /// </summary>
        private void OnBatchEncoderStop(int hrCode)
        {
            MediaConverterStopEventArgs E = new MediaConverterStopEventArgs(hrCode);
            if (OnMediaConverterStop != null)
            {
                OnMediaConverterStop(this, E);
            }
        }

        /// <summary>
        /// All thirteen callback values are copied into the event arguments in the order received,
        /// without any conversion.
        /// </summary>
        private void OnBatchEncoderProgress(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrcDestFileName, string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            // The event arguments are built even when no one is subscribed, and they are passed to
            // each handler as they are.
            MediaConverterProgressEventArgs E = new MediaConverterProgressEventArgs(lJobsProgress, lJobProgress, lSegmentProgress, lJobNumber, lJobsCount, llDestFileSize, llFullDestSize, bstrcDestFileName, bstrSourceFileName, bIsMediaFile, bIsDVD, lPassIndex, lTotalPassNumber);
            if (OnMediaConverterProgress != null)
            {
                OnMediaConverterProgress(this, E);
            }
        }

        /// <summary>
        /// Reached from the encoder's error callback and directly from the Add methods and Run with
        /// code 0.
        /// </summary>
        private void OnBatchEncoderError(int hrCode, string strDescription)
        {
            // The flag is set before subscribers run, so a handler that reads bErrorConvert
            // already sees true.
            bErrorConvert = true;
            MediaConverterErrorEventArgs E = new MediaConverterErrorEventArgs(hrCode, strDescription);
            if (OnMediaConverterError != null)
            {
                OnMediaConverterError(this, E);
            }
        }

        #endregion

        #endregion
    }


}
