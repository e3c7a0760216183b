/*
 * Wraps a queue-based encoding component behind a managed class. Each of the four Add methods
 * turns one source into a queued job: a media file, a DVD title, an audio file or CD track, or DVD
 * audio. Run then starts encoding everything queued. Before queuing, every Add picks a target name
 * that is neither on disk nor already given to an earlier job, using a shared case-insensitive set
 * that Run empties. Video jobs go one of two ways: a plain job object, or, when enhancement or
 * 2D-to-3D is asked for, a processor with a filter chain that is serialized to a job string. The
 * component's start, progress, stop and error notifications are repackaged into the event-args
 * classes below and re-raised as this class's events, and the error path also sets bErrorConvert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

using HDX4MediaConverter2;

namespace HDX4MediaConverter
{
    #region data for events

    /// <summary>
    /// Carries the code that comes with a stop notification. Run's failure path raises it with 0
    /// after the matching error event.
    /// </summary>
    public class MediaConverterStopEventArgs : EventArgs
    {
        public MediaConverterStopEventArgs(int hrCode)
               : base()
        {
            this.m_hrCode = hrCode;
        }

        /// <summary>
        /// Public field rather than a property, so subscribers read e.m_hrCode directly.
        /// </summary>
        public int m_hrCode;
    }

    /// <summary>
    /// Carries no data; the event only signals that encoding began.
    /// </summary>
    public class MediaConverterStartEventArgs : EventArgs
    {
        public MediaConverterStartEventArgs()
               : base()
        {
            
        }
    }

    /// <summary>
    /// Copies the thirteen values of one progress notification unchanged. The fields are in the
    /// same order as the constructor parameters, which OnHDX4MediaConverterProgress forwards as
    /// received. The two b-prefixed flags stay ints here; they are not converted to bool.
    /// </summary>
    public class MediaConverterProgressEventArgs : EventArgs
    {
        public MediaConverterProgressEventArgs(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber,
                                        int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrcDestFileName,
                                        string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
               : base()
        {
            this.m_lJobsProgress = lJobsProgress;
            this.m_lJobProgress = lJobProgress;
            this.m_lSegmentProgress = lSegmentProgress;
            this.m_lJobNumber = lJobNumber;
            this.m_lJobsCount = lJobsCount;
            this.m_llDestFileSize = llDestFileSize;
            this.m_llFullDestSize = llFullDestSize;
            this.m_bstrcDestFileName = bstrcDestFileName;
            this.m_bstrSourceFileName = bstrSourceFileName;
            this.m_bIsMediaFile = bIsMediaFile;
            this.m_bIsDVD = bIsDVD;

            this.m_lPassIndex = lPassIndex;
            this.m_lTotalPassNumber = lTotalPassNumber;
        }

        public int m_lJobsProgress;
        public int m_lJobProgress;
        public int m_lSegmentProgress;
        public int m_lJobNumber;
        public int m_lJobsCount;
        /// <summary>
        /// Both sizes are long rather than int, so byte counts above 2,147,483,647 fit without
        /// wrapping.
        /// </summary>
        public long m_llDestFileSize;
        public long m_llFullDestSize;
        public string m_bstrcDestFileName;
        public string m_bstrSourceFileName;
        public int m_bIsMediaFile;
        public int m_bIsDVD;

        public int m_lPassIndex;
        public int m_lTotalPassNumber;
    }

    /// <summary>
    /// Pairs a code with a text message. Failures caught inside this class always arrive with code
    /// 0 and the caught exception's Message.
    /// </summary>
    public class MediaConverterErrorEventArgs : EventArgs
    {
        public MediaConverterErrorEventArgs(int hrCode, string strDescription)
               : base()
        {
            this.m_hrCode = hrCode;
            this.m_Description = strDescription;
        }

        public int m_hrCode;
        public string m_Description;
    }

    #endregion


    public partial class MediaConverter
    {
        /// <summary>
        /// Bit flags for a COM class context, so members combine with bitwise OR.
        /// </summary>
        [Flags]
        enum CLSCTX : uint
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
            /// The combined values work out as CLSCTX_INPROC = 0x1|0x2 = 0x3, CLSCTX_SERVER =
            /// 0x1|0x4|0x10 = 0x15, and CLSCTX_ALL = 0x15|0x2 = 0x17.
            /// </summary>
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }


        /// <summary>
        /// CoGetClassObject is a function that maps a CLSID (class id) 
        /// to a GUID on a server
        /// </summary>
        /// <param name="clsid">class id</param>
        /// <param name="dwClsContext">is used to control the instantiation process.</param>
        /// <param name="pServerInfo">a pointer to additional server info</param>
        /// <param name="riid">an interface on the object that the caller will use to communicate with the object</param>
        /// <returns></returns>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);


        /// <summary>
        /// http://msdn.microsoft.com/ja-jp/library/ms686350(en-us,VS.85).aspx
        /// </summary>
        [ComImportAttribute(), 
        GuidAttribute("B196B28F-BAB4-101A-B69C-00AA00341D07"), 
        InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            /// <summary>
            /// With ComImport, methods must be declared in vtable order: the two IClassFactory
            /// methods first, then the three IClassFactory2 methods. Without PreserveSig, a failing
            /// HRESULT is thrown as an exception, and the last out pointer becomes the managed
            /// return value.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                [In, MarshalAs(UnmanagedType.Interface)]
                object unused,
                [In, MarshalAs(UnmanagedType.LPStruct)]
                Guid iid);

            void LockServer(
                int fLock);

            IntPtr GetLicInfo();

            /// <summary>
            /// The key comes back as a BSTR and is marshaled into a managed string. That same
            /// string form is what CreateInstanceLic takes as bstrKey.
            /// </summary>
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)]
                int reserved);

            /// <summary>
            /// Like CreateInstance, but it also passes a license key. The returned object is
            /// marshaled as an interface of the requested iid.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)]
                object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)]
                object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)]
                Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)]
                string bstrKey);
        }

        /// <summary>
        /// The single component instance, created in the constructor. Every Add method queues onto
        /// it, Run and Abort drive it, and its four events feed the handlers below.
        /// </summary>
        CHDX4MediaConverterImpl oHDX4MediaConverter;

        /// <summary>
        /// The targets of the jobs queued since the last Run, which are not on disk yet.
        /// </summary>
        HashSet<string> oQueuedTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Abort sets this to true and it stays true until the next Run resets it.
        /// </summary>
        public bool bAbortConvert = false;
        /// <summary>
        /// Set to true by OnHDX4MediaConverterError, including for AddJob failures caught before
        /// Run. Run clears it on entry, so an error raised while queuing no longer shows once
        /// encoding starts.
        /// </summary>
        public bool bErrorConvert = false;
        public string sCurrentInputFile = "";
        public int iCurrentConvertIndex = 0;

        #region events

        /// <summary>
        /// Each delegate gets this instance as sender plus the matching args class, so subscribers
        /// can tell which converter raised the event.
        /// </summary>
        public delegate void MediaConverterStartEventHandler(object sender, MediaConverterStartEventArgs e);
        public delegate void MediaConverterStopEventHandler(object sender, MediaConverterStopEventArgs e);
        public delegate void MediaConverterProgressEventHandler(object sender, MediaConverterProgressEventArgs e);
        public delegate void MediaConverterErrorEventHandler(object sender, MediaConverterErrorEventArgs e);

        public event MediaConverterStartEventHandler OnMediaConverterStart;
        public event MediaConverterStopEventHandler OnMediaConverterStop;
        public event MediaConverterProgressEventHandler OnMediaConverterProgress;
        public event MediaConverterErrorEventHandler OnMediaConverterError;

        /// <summary>
        /// The args object is built even with no subscriber; with none attached the null check
        /// makes the call do nothing.
        /// </summary>
        private void OnHDX4MediaConverterStart()
        {
            MediaConverterStartEventArgs TheArgs = new MediaConverterStartEventArgs();

            if (OnMediaConverterStart != null)
                OnMediaConverterStart(this, TheArgs);
        }

        /// <summary>
        /// hrCode comes either from the component's stop notification or as 0 from Run's catch
        /// block.
        /// </summary>
        private void OnHDX4MediaConverterStop(int hrCode)
        {
            MediaConverterStopEventArgs TheArgs = new MediaConverterStopEventArgs(hrCode);

            if (OnMediaConverterStop != null)
                OnMediaConverterStop(this, TheArgs);

        }

        /// <summary>
        /// Adapter between the component's flat parameter list and a single args object; nothing is
        /// filtered or rescaled on the way.
        /// </summary>
        private void OnHDX4MediaConverterProgress(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber,
                                        int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrcDestFileName,
                                        string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            MediaConverterProgressEventArgs TheArgs = new MediaConverterProgressEventArgs(lJobsProgress, lJobProgress, lSegmentProgress, lJobNumber,
                                                        lJobsCount, llDestFileSize, llFullDestSize, bstrcDestFileName,
                                                        bstrSourceFileName, bIsMediaFile, bIsDVD, lPassIndex, lTotalPassNumber);
            if (OnMediaConverterProgress != null)
                OnMediaConverterProgress(this, TheArgs);
        }

        /// <summary>
        /// The flag is set before the event fires, so a handler that reads bErrorConvert already
        /// sees true.
        /// </summary>
        private void OnHDX4MediaConverterError(int hrCode, string strDescription)
        {
            bErrorConvert = true;


            MediaConverterErrorEventArgs TheArgs = new MediaConverterErrorEventArgs(hrCode, strDescription);

            if (OnMediaConverterError != null)
                OnMediaConverterError(this, TheArgs);
        }

        #endregion

        /// <summary>
        /// The component is created here, so a failure to create it surfaces as an exception from
        /// this constructor.
        /// </summary>
        public MediaConverter()
        {
            InitializeHDX4MediaConverter();
        }

        /// <summary>
        /// The handlers are attached once, before any job can be queued, so every notification from
        /// the first Run on reaches this class's events.
        /// </summary>
        private void InitializeHDX4MediaConverter()
        {
            oHDX4MediaConverter = new CHDX4MediaConverterImpl();
            oHDX4MediaConverter.OnEncStart += OnHDX4MediaConverterStart;
            oHDX4MediaConverter.OnEncProgress += OnHDX4MediaConverterProgress;
            oHDX4MediaConverter.OnEncStop += OnHDX4MediaConverterStop;
            oHDX4MediaConverter.OnEncError += OnHDX4MediaConverterError;
        }


        // Windows XP might not load ocx correctly
        public void AddVideoFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop
            , bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle, int iStabilizeLevel, int iStabPass, string sStabID
            , bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // The name gets a suffix until neither a file nor a job queued before has it:
            // "clip.mp4", then "clip 1.mp4", then "clip 2.mp4".
            string strOutputFile = Path.Combine(outputpath, filename + "." + fileextension);
            // A new FileInfo is made for each candidate because each instance is bound to a single
            // path.
            FileInfo fiOutputFile = new FileInfo(strOutputFile);

            int iNumber = 0;
            // The set compares with OrdinalIgnoreCase, so a queued "Clip.mp4" also blocks
            // "clip.mp4". The loop ends only when both checks fail for a candidate.
            while (fiOutputFile.Exists == true || oQueuedTargets.Contains(strOutputFile))
            {
                iNumber++;
                strOutputFile = Path.Combine(outputpath, filename + " " + iNumber.ToString() + "." + fileextension);
                fiOutputFile = new FileInfo(strOutputFile);

            }
            // Reserving the name here makes the next Add in the same batch skip it, even though
            // the file will not exist until encoding runs.
            oQueuedTargets.Add(strOutputFile);

            // These defaults are passed on when no valid cut is given.
            double start = 0;
            double stop = -1;

            // The cut applies only when the stop is positive and after the start. For example,
            // cutstart 5 and cutstop 12 give start 5 and stop 12. Cutstart 12 and cutstop 5 fail
            // the test and keep 0 and -1.
            if (cutstop > 0 && (cutstop - cutstart) > 0)
            {
                start = cutstart;
                stop = cutstop;
            }

            
            // Neither option set selects the plain job. Otherwise b2Dto3D is checked first, so
            // iAngle and the stabilisation arguments only take effect when bEnhance is true and
            // b2Dto3D is false.
            if (bEnhance == false && b2Dto3D == false)
            {
                // The plain job type has no processor or filter support; it is configured through
                // SetProfile and Create calls only.
                CHDX4MediaConverterJobImpl TheJob;
                TheJob = new CHDX4MediaConverterJobImpl();

                TheJob.SetProfile(profilestring);
                TheJob.CreateFileJob(strOutputFile, inputfile, start, stop);
                // Only the first video stream and first audio stream, addressed by index 0, go
                // into the job.
                TheJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);
                TheJob.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);

                try
                {
                    // Exceptions from AddJob are reported as an error with code 0. Exceptions
                    // from AddJobXML in the filter branches are not caught and reach the caller.
                    oHDX4MediaConverter.AddJob(TheJob);

                }
                catch (Exception ex)
                {
                    OnHDX4MediaConverterError(0, ex.Message);
                }
            }
            else
            {
                // Both sub-branches create this object; it is declared outside them only to share
                // the name.
                CHDX4MediaConverterJob2Impl TheJobV3 = null;

                // 2D-to-3D takes priority, so when it is set the enhancement, rotation and
                // stabilisation arguments are not used.
                if (b2Dto3D == true)
                {
                    TheJobV3 = new CHDX4MediaConverterJob2Impl();

                    // Each Job2 build in this file follows the same sequence: source, profile,
                    // target name, then the time range.
                    TheJobV3.CreateFileJob(inputfile);

                    TheJobV3.LoadProfile(profilestring);

                    TheJobV3.SetTargetFileName(strOutputFile);

                    // Receives the cut values worked out above, so 0 and -1 when no valid cut was
                    // given.
                    TheJobV3.SelectPart(start, stop);

                    // add processors
                    HDX4MediaConverterProcessorManager TheProcessorManager
                        = new HDX4MediaConverterProcessorManager();

                    IHDX4MediaConverterProcessorJob TheProcessor = null;
                    // One video processor holds the filter chain; the filters are added to it in
                    // the order enhancer, then 3D.
                    TheProcessorManager.CreateProcessor(
                        EBEProcessingStreamType.ebestmProcessVideo, out TheProcessor);


                    // filters
                    // add video enhancement filter
                    IHDX4MediaConverterFilter TheFilter = null;
                    // The enhancer here is given strength 0 and auto colour balance off, so
                    // bEnhance, iEnhanceLevel and bAutoColor play no part in the 3D branch.
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoEnhancer, out TheFilter);

                    string strDisplayName, strDescription;
                    EBEProcessingFilterType eType;

                    TheFilter.GetDescription(out strDisplayName, out strDescription, out eType);

                    IHDX4MediaConverterFiltersSettingsZones TheZones;
                    TheFilter.GetSettingsZones(out TheZones);

                    IHDX4MediaConverterFiltersSettings TheSettings;
                    // AddZone(0, 0) makes one settings zone and returns the object through which
                    // this filter's parameters are written.
                    TheZones.AddZone(0, 0, out TheSettings);

                    EBEProcessingFilterType fid;
                    TheSettings.GetID(out fid);

                    // Casting a COM object to another interface queries the object for it. An
                    // object without that interface throws InvalidCastException, which nothing
                    // here catches.
                    IHDX4MCFVideoEnhancerSettings TheEnhancerSettings =
                        (IHDX4MCFVideoEnhancerSettings)TheSettings;

                    TheEnhancerSettings.SetAutoColorBalance(false);
                    TheEnhancerSettings.SetEnhancementStrength(0);

                    TheProcessor.AddFilter(TheFilter);



                    // 3D filter
                    IHDX4MediaConverterFilter TheFilter4 = null;
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideo3D, out TheFilter4);

                    string strDisplayName4, strDescription4;
                    EBEProcessingFilterType eType4;

                    TheFilter4.GetDescription(out strDisplayName4, out strDescription4, out eType4);

                    IHDX4MediaConverterFiltersSettingsZones TheZones4;
                    TheFilter4.GetSettingsZones(out TheZones4);

                    IHDX4MediaConverterFiltersSettings TheSettings4;
                    TheZones4.AddZone(0, 0, out TheSettings4);

                    EBEProcessingFilterType fid4;
                    TheSettings4.GetID(out fid4);

                    IHDX4MCFVideo3DSettings The3DSettings =
                        (IHDX4MCFVideo3DSettings)TheSettings4;

                    // The int is cast straight to the enum with no range check, so any value the
                    // caller passes reaches the filter.
                    The3DSettings.Set3DMode((EBEPF3DMode)i3DMode);

                    The3DSettings.SetFlip(b3DFlip);
                    The3DSettings.SetBrightness(i3DBrightness);
                    The3DSettings.SetDepthEffect(i3DDepth);
                    The3DSettings.SetFrameOffset(i3DFrames);

                    // The feature count starts at 64, and any of the three tests below forces it
                    // to 0. Trace: depth 5, frames 1, flow on keeps 64. Frames 2 gives 0. Depth
                    // -12 gives 0.
                    The3DSettings.SetFeatureCount(64);

                    if (b3DNoFlow == true)
                        The3DSettings.SetFeatureCount(0);


                    // faster processing
                    if (i3DFrames > 1)
                        The3DSettings.SetFeatureCount(0);

                    // additional parameters not visible in GUI
                    if ((i3DDepth < -10) || (i3DDepth > 10))
                        The3DSettings.SetFeatureCount(0); // no motion detection

                    TheProcessor.AddFilter(TheFilter4);


                    // The video stream carries the processor, while audio stream 0 is added with a
                    // null processor and so gets no filtering.
                    TheJobV3.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                 HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                 TheProcessor);

                    TheJobV3.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                 HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                 null);



                    string strJob;
                    // Get serializes the whole job to a string, and AddJobXML queues that string
                    // rather than the object. A failure here does not pass through
                    // OnHDX4MediaConverterError, so bErrorConvert stays unchanged.
                    TheJobV3.Get(out strJob);

                    oHDX4MediaConverter.AddJobXML(strJob);
                }
                else
                {
                    // Reached only when bEnhance is true and b2Dto3D is false.
                    TheJobV3 = new CHDX4MediaConverterJob2Impl();

                    TheJobV3.CreateFileJob(inputfile);

                    TheJobV3.LoadProfile(profilestring);

                    TheJobV3.SetTargetFileName(strOutputFile);

                    TheJobV3.SelectPart(start, stop);

                    // add processors
                    HDX4MediaConverterProcessorManager TheProcessorManager
                        = new HDX4MediaConverterProcessorManager();

                    IHDX4MediaConverterProcessorJob TheProcessor = null;
                    TheProcessorManager.CreateProcessor(
                        EBEProcessingStreamType.ebestmProcessVideo, out TheProcessor);


                    // filters
                    // add video enhancement filter
                    IHDX4MediaConverterFilter TheFilter = null;
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoEnhancer, out TheFilter);

                    string strDisplayName, strDescription;
                    EBEProcessingFilterType eType;

                    TheFilter.GetDescription(out strDisplayName, out strDescription, out eType);

                    IHDX4MediaConverterFiltersSettingsZones TheZones;
                    TheFilter.GetSettingsZones(out TheZones);

                    IHDX4MediaConverterFiltersSettings TheSettings;
                    TheZones.AddZone(0, 0, out TheSettings);

                    EBEProcessingFilterType fid;
                    TheSettings.GetID(out fid);



                    IHDX4MCFVideoEnhancerSettings TheEnhancerSettings =
                        (IHDX4MCFVideoEnhancerSettings)TheSettings;


                    // These first two calls are always replaced by one arm of the if/else just
                    // below, so the if/else decides the final values.
                    TheEnhancerSettings.SetAutoColorBalance(bAutoColor);
                    // A negative level is reinterpreted by the uint cast. For example, -1 becomes
                    // 4294967295.
                    TheEnhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);


                    // Since bEnhance is true here, only iStabPass decides. iStabPass 1 gives
                    // strength 0 and no auto colour. Any other pass, say iStabPass 2 with level
                    // 50, gives strength 50 and the caller's colour choice.
                    if (bEnhance == true && iStabPass != 1)
                    {
                        TheEnhancerSettings.SetAutoColorBalance(bAutoColor);
                        TheEnhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);
                    }
                    else
                    {
                        TheEnhancerSettings.SetAutoColorBalance(false);
                        TheEnhancerSettings.SetEnhancementStrength(0);
                    }

                    TheProcessor.AddFilter(TheFilter);

                    // move video to stabilize
                    if (iStabilizeLevel > 0) // 1 = none, 2 = weak, 3 = medium, 4 = strong, 5 = ultra
                    {
                        IHDX4MediaConverterFilter TheFilterS = null;
                        TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoStabilisation, out TheFilterS);

                        string strDisplayNameS, strDescriptionS;
                        EBEProcessingFilterType eTypeS;

                        TheFilterS.GetDescription(out strDisplayNameS, out strDescriptionS, out eTypeS);

                        IHDX4MediaConverterFiltersSettingsZones TheZonesS;
                        TheFilterS.GetSettingsZones(out TheZonesS);

                        IHDX4MediaConverterFiltersSettings TheSettingsS;
                        TheZonesS.AddZone(0, 0, out TheSettingsS);

                        EBEProcessingFilterType fidS;
                        TheSettingsS.GetID(out fidS);

                        IHDX4MCFVideoStabilisationSettings TheStabilisationSettings =
                            (IHDX4MCFVideoStabilisationSettings)TheSettingsS;

                        // Pass 1 clears the second-pass setting and pass 2 sets it. Any other
                        // value leaves the filter's own default untouched.
                        if (iStabPass == 1)
                            TheStabilisationSettings.SetSecondPass(false);

                        if (iStabPass == 2)
                            TheStabilisationSettings.SetSecondPass(true);

                        // Mode, feature count 128, no motion drawing and resizing on are fixed for
                        // every stabilised job; only strength and pass vary.
                        TheStabilisationSettings.SetStabMode(EBEPFStabilisationMode.ebepfsmSmoothRough);

                        // The level is shifted down by one before the cast. For example, level 3
                        // becomes enum value 2, and level 1 becomes 0.
                        TheStabilisationSettings.SetLopassStrength((EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                        TheStabilisationSettings.SetFeatureCount(128);
                        TheStabilisationSettings.SetDrawMotion(false);
                        TheStabilisationSettings.SetResize(true);
                        // Logs File set path
                        string strStabDir;
                        // The temp folder is built as the roaming application-data folder, then a
                        // fixed vendor folder, then the assembly title, then Logs.
                        strStabDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                        Assembly Info;
                        Info = Assembly.GetExecutingAssembly();

                        // GetCustomAttribute returns null if the executing assembly has no
                        // AssemblyTitleAttribute, so reading Title needs that attribute to be
                        // present.
                        AssemblyTitleAttribute TheTitleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Info, typeof(AssemblyTitleAttribute));
                        
                        strStabDir += @"\Ralbevel Media\" + TheTitleAttribute.Title + @"\Logs";

                        // Jobs given the same sStabID, such as the two passes of one clip, get the
                        // same subfolder.
                        if (sStabID != null)
                            strStabDir += @"\" + sStabID;


                        DirectoryInfo di = new DirectoryInfo(strStabDir);

                        // Any failure to create the folder is swallowed. SetTempPath below still
                        // receives the path whether or not it now exists.
                        try
                        {
                            if (di.Exists == false)
                                di.Create();
                        }
                        catch
                        {

                        }

                        TheStabilisationSettings.SetTempPath(strStabDir);

                        TheProcessor.AddFilter(TheFilterS);

                    }


                    // move video to rotate
                    if (iAngle != 0 && iStabPass != 1)
                    {
                        // The rotator is left out on stabilisation pass 1, together with the
                        // enhancer strength and the audio, so pass 1 handles only stabilised
                        // video.
                        IHDX4MediaConverterFilter TheFilter2 = null;
                        TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoRotator, out TheFilter2);

                        string strDisplayName2, strDescription2;
                        EBEProcessingFilterType eType2;

                        TheFilter2.GetDescription(out strDisplayName2, out strDescription2, out eType2);

                        IHDX4MediaConverterFiltersSettingsZones TheZones2;
                        TheFilter2.GetSettingsZones(out TheZones2);

                        IHDX4MediaConverterFiltersSettings TheSettingsR;
                        TheZones2.AddZone(0, 0, out TheSettingsR);

                        EBEProcessingFilterType fid2;
                        TheSettingsR.GetID(out fid2);

                        IHDX4MCFVideoRotarorSettings TheRotatorSettings =
                            (IHDX4MCFVideoRotarorSettings)TheSettingsR;

                        // 90 and -270 map to CCR, -90 and 270 map to CR, and ±180 maps to 180. Any
                        // other non-zero angle, such as 45, still adds the rotator but sets no
                        // mode on it.
                        if (iAngle == 90 || iAngle == -270)
                            TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrmCCR, EBEPFRotationPlacingMode.ebepfrpmNone);

                        if (iAngle == -90 || iAngle == 270)
                            TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrmCR, EBEPFRotationPlacingMode.ebepfrpmNone);

                        if (iAngle == -180 || iAngle == 180)
                            TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrm180, EBEPFRotationPlacingMode.ebepfrpmNone);

                        TheProcessor.AddFilter(TheFilter2);
                    }



                    // The processor carrying the enhancer, plus the stabiliser and rotator when
                    // they were added, is attached to video stream 0.
                    TheJobV3.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                 HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                 TheProcessor);

                    // On pass 1 no audio stream is added, so that job's output holds video only.
                    if (iStabPass != 1)
                    {
                        TheJobV3.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                 HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                 null);
                    }


                    string strJob;
                    TheJobV3.Get(out strJob);

                    // Same serialize-and-queue step as the 3D branch, outside any try block.
                    oHDX4MediaConverter.AddJobXML(strJob);
                }
            }
        }


        // Windows XP might not load ocx correctly
        public void AddVideoDVD(string inputpath, int title, string outputpath, double start, double stop, 
            int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop
            , bool bEnhance, int iEnhanceLevel, bool bAutoColor, int iAngle, int iStabilizeLevel, int iStabPass, string sStabID
            , bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // Uses the same naming loop and the same reservation set as the other Add methods.
            // That way a file job and a DVD job in one batch can never pick the same target.
            string strOutputFile = Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo fiOutputFile = new FileInfo(strOutputFile);

            int iNumber = 0;
            while (fiOutputFile.Exists == true || oQueuedTargets.Contains(strOutputFile))
            {
                iNumber++;
                strOutputFile = Path.Combine(outputpath, filename + " " + iNumber.ToString() + "." + fileextension);
                fiOutputFile = new FileInfo(strOutputFile);

            }
            oQueuedTargets.Add(strOutputFile);


            // The caller's title range is the default here, instead of 0 and -1; a valid cut
            // replaces it entirely.
            double dstart = start;
            double dstop = stop;

            if (cutstop > 0 && (cutstop - cutstart) > 0)
            {
                dstart = cutstart;
                dstop = cutstop;
            }

            // encode without filter
            if (bEnhance == false && b2Dto3D==false)
            {
                // Plain DVD path, used when neither enhancement nor 3D is requested.
                CHDX4MediaConverterJobImpl TheJob;
                TheJob = new CHDX4MediaConverterJobImpl();

                TheJob.SetProfile(profilestring);
                // The title number selects which DVD title the job reads; dstart and dstop bound
                // it.
                TheJob.CreateDVDJob(strOutputFile, inputpath, title, dstart, dstop);
                TheJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);

                // A negative langIndex or subpicIndex, such as -1, adds no audio or subpicture
                // stream at all.
                if (langIndex >= 0)
                    TheJob.AddAudioStream(langIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);

                if (subpicIndex >= 0)
                    TheJob.AddSubpictureStream(subpicIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);


                try
                {
                    oHDX4MediaConverter.AddJob(TheJob);

                }
                catch (Exception ex)
                {
                    OnHDX4MediaConverterError(0, ex.Message);
                }
            }
            else
            {
                // encode using filter
                CHDX4MediaConverterJob2Impl TheJobV3 = null;

                if (b2Dto3D == true)
                {
                    TheJobV3 = new CHDX4MediaConverterJob2Impl();
                    // The Job2 form takes the title at creation and applies the time range
                    // afterwards through SelectPart.
                    TheJobV3.CreateDVDJob(inputpath, title);
                    TheJobV3.LoadProfile(profilestring);
                    TheJobV3.SetTargetFileName(strOutputFile);

                    TheJobV3.SelectPart(dstart, dstop);

                    // add processors
                    HDX4MediaConverterProcessorManager TheProcessorManager
                        = new HDX4MediaConverterProcessorManager();

                    IHDX4MediaConverterProcessorJob TheProcessor = null;
                    TheProcessorManager.CreateProcessor(
                        EBEProcessingStreamType.ebestmProcessVideo, out TheProcessor);


                    // filters
                    // add video enhancement filter
                    IHDX4MediaConverterFilter TheFilter = null;
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoEnhancer, out TheFilter);

                    string strDisplayName, strDescription;
                    EBEProcessingFilterType eType;

                    TheFilter.GetDescription(out strDisplayName, out strDescription, out eType);

                    IHDX4MediaConverterFiltersSettingsZones TheZones;
                    TheFilter.GetSettingsZones(out TheZones);

                    IHDX4MediaConverterFiltersSettings TheSettings;
                    TheZones.AddZone(0, 0, out TheSettings);

                    EBEProcessingFilterType fid;
                    TheSettings.GetID(out fid);

                    IHDX4MCFVideoEnhancerSettings TheEnhancerSettings =
                        (IHDX4MCFVideoEnhancerSettings)TheSettings;

                    TheEnhancerSettings.SetAutoColorBalance(false);
                    TheEnhancerSettings.SetEnhancementStrength(0);

                    TheProcessor.AddFilter(TheFilter);



                    // 3D filter
                    IHDX4MediaConverterFilter TheFilter4 = null;
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideo3D, out TheFilter4);

                    string strDisplayName4, strDescription4;
                    EBEProcessingFilterType eType4;

                    TheFilter4.GetDescription(out strDisplayName4, out strDescription4, out eType4);

                    IHDX4MediaConverterFiltersSettingsZones TheZones4;
                    TheFilter4.GetSettingsZones(out TheZones4);

                    IHDX4MediaConverterFiltersSettings TheSettings4;
                    TheZones4.AddZone(0, 0, out TheSettings4);

                    EBEProcessingFilterType fid4;
                    TheSettings4.GetID(out fid4);

                    IHDX4MCFVideo3DSettings The3DSettings =
                        (IHDX4MCFVideo3DSettings)TheSettings4;

                    The3DSettings.Set3DMode((EBEPF3DMode)i3DMode);

                    The3DSettings.SetFlip(b3DFlip);
                    The3DSettings.SetBrightness(i3DBrightness);
                    The3DSettings.SetDepthEffect(i3DDepth);
                    The3DSettings.SetFrameOffset(i3DFrames);

                    The3DSettings.SetFeatureCount(64);

                    if (b3DNoFlow == true)
                        The3DSettings.SetFeatureCount(0);


                    // faster processing
                    if (i3DFrames > 1)
                        The3DSettings.SetFeatureCount(0);

                    // additional parameters not visible in GUI
                    if ((i3DDepth < -10) || (i3DDepth > 10))
                        The3DSettings.SetFeatureCount(0); // no motion detection

                    TheProcessor.AddFilter(TheFilter4);


                    TheJobV3.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                        HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                        TheProcessor);


                    if (langIndex >= 0)
                    {
                        // Here langIndex is passed as a stream ID, while the plain DVD branch
                        // passes the same number as a stream index. The uint cast cannot wrap
                        // because of the >= 0 test above.
                        TheJobV3.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamID,
                                     HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                     null);
                    }

                    if (subpicIndex >= 0)
                    {
                        TheJobV3.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamID,
                                    HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                    null);
                    }
                    string strJob;
                    TheJobV3.Get(out strJob);

                    oHDX4MediaConverter.AddJobXML(strJob);
                }
                else
                {
                    // Reached only when bEnhance is true and b2Dto3D is false, mirroring the
                    // filter branch of AddVideoFile.
                    TheJobV3 = new CHDX4MediaConverterJob2Impl();
                    TheJobV3.CreateDVDJob(inputpath, title);
                    TheJobV3.LoadProfile(profilestring);
                    TheJobV3.SetTargetFileName(strOutputFile);

                    TheJobV3.SelectPart(dstart, dstop);

                    // add processors
                    HDX4MediaConverterProcessorManager TheProcessorManager
                        = new HDX4MediaConverterProcessorManager();

                    IHDX4MediaConverterProcessorJob TheProcessor = null;
                    TheProcessorManager.CreateProcessor(
                        EBEProcessingStreamType.ebestmProcessVideo, out TheProcessor);


                    // filters
                    // add video enhancement filter
                    IHDX4MediaConverterFilter TheFilter = null;
                    TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoEnhancer, out TheFilter);

                    string strDisplayName, strDescription;
                    EBEProcessingFilterType eType;

                    TheFilter.GetDescription(out strDisplayName, out strDescription, out eType);

                    IHDX4MediaConverterFiltersSettingsZones TheZones;
                    TheFilter.GetSettingsZones(out TheZones);

                    IHDX4MediaConverterFiltersSettings TheSettings;
                    TheZones.AddZone(0, 0, out TheSettings);

                    EBEProcessingFilterType fid;
                    TheSettings.GetID(out fid);



                    IHDX4MCFVideoEnhancerSettings TheEnhancerSettings =
                        (IHDX4MCFVideoEnhancerSettings)TheSettings;

                    TheEnhancerSettings.SetAutoColorBalance(bAutoColor);
                    TheEnhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);

                    // Same override as the file version: pass 1 zeroes the strength and turns auto
                    // colour off; any other pass keeps the caller's values.
                    if (bEnhance == true && iStabPass != 1)
                    {
                        TheEnhancerSettings.SetAutoColorBalance(bAutoColor);
                        TheEnhancerSettings.SetEnhancementStrength((uint)iEnhanceLevel);
                    }
                    else
                    {
                        TheEnhancerSettings.SetAutoColorBalance(false);
                        TheEnhancerSettings.SetEnhancementStrength(0);
                    }

                    TheProcessor.AddFilter(TheFilter);

                    // move video to stabilize
                    if (iStabilizeLevel > 0) // 1 = none, 2 = weak, 3 = medium, 4 = strong, 5 = ultra
                    {

                        IHDX4MediaConverterFilter TheFilterS = null;
                        TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoStabilisation, out TheFilterS);

                        string strDisplayNameS, strDescriptionS;
                        EBEProcessingFilterType eTypeS;

                        TheFilterS.GetDescription(out strDisplayNameS, out strDescriptionS, out eTypeS);

                        IHDX4MediaConverterFiltersSettingsZones TheZonesS;
                        TheFilterS.GetSettingsZones(out TheZonesS);

                        IHDX4MediaConverterFiltersSettings TheSettingsS;
                        TheZonesS.AddZone(0, 0, out TheSettingsS);

                        EBEProcessingFilterType fidS;
                        TheSettingsS.GetID(out fidS);

                        IHDX4MCFVideoStabilisationSettings TheStabilisationSettings =
                            (IHDX4MCFVideoStabilisationSettings)TheSettingsS;

                        if (iStabPass == 1)
                            TheStabilisationSettings.SetSecondPass(false);

                        if (iStabPass == 2)
                            TheStabilisationSettings.SetSecondPass(true);

                        TheStabilisationSettings.SetStabMode(EBEPFStabilisationMode.ebepfsmSmoothRough);
                        // Level 1 to 5 maps to strength 0 to 4, exactly as in the file version.
                        TheStabilisationSettings.SetLopassStrength((EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                        TheStabilisationSettings.SetFeatureCount(128);
                        TheStabilisationSettings.SetDrawMotion(false);
                        TheStabilisationSettings.SetResize(true);
                        // Logs File set path
                        string strStabDir = Path.Combine(Ralbevel.ApplicationUtils.AppHelper.Instance.ApplicationDataPath, "Logs");
                        
                        // Unlike AddVideoFile, the base here is Logs under AppHelper's
                        // ApplicationDataPath, joined with Path.Combine.
                        if (sStabID != null)
                            strStabDir = Path.Combine(strStabDir, sStabID);

                        DirectoryInfo di = new DirectoryInfo(strStabDir);

                        // As in the file version, a failed create is ignored and the path is still
                        // handed to the stabiliser.
                        try
                        {
                            if (di.Exists == false)
                                di.Create();
                        }
                        catch
                        {

                        }

                        TheStabilisationSettings.SetTempPath(strStabDir);

                        TheProcessor.AddFilter(TheFilterS);
                    }


                    // move video to rotate
                    if (iAngle != 0 && iStabPass!=1)
                    {
                        IHDX4MediaConverterFilter TheFilter2 = null;
                        TheProcessorManager.CreateFilter(EBEProcessingFilterType.ebepfVideoRotator, out TheFilter2);

                        string strDisplayName2, strDescription2;
                        EBEProcessingFilterType eType2;

                        TheFilter2.GetDescription(out strDisplayName2, out strDescription2, out eType2);

                        IHDX4MediaConverterFiltersSettingsZones TheZones2;
                        TheFilter2.GetSettingsZones(out TheZones2);

                        IHDX4MediaConverterFiltersSettings TheSettingsR;
                        TheZones2.AddZone(0, 0, out TheSettingsR);

                        EBEProcessingFilterType fid2;
                        TheSettingsR.GetID(out fid2);

                        IHDX4MCFVideoRotarorSettings TheRotatorSettings =
                            (IHDX4MCFVideoRotarorSettings)TheSettingsR;

                        // Same angle-to-mode mapping as in AddVideoFile.
                        if (iAngle == 90  || iAngle== -270)
                            TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrmCCR, EBEPFRotationPlacingMode.ebepfrpmNone);

                        if (iAngle == -90 || iAngle== 270)
                           TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrmCR, EBEPFRotationPlacingMode.ebepfrpmNone);

                        if (iAngle == -180 || iAngle==180)
                            TheRotatorSettings.SetRotationMode(EBEPFRotationMode.ebepfrm180, EBEPFRotationPlacingMode.ebepfrpmNone);

                        TheProcessor.AddFilter(TheFilter2);
                    }



                    TheJobV3.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex,
                                        HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                        TheProcessor);

                    // Audio and subpicture streams are added only when this is not stabilisation
                    // pass 1, and each one only when its index is 0 or more.
                    if (iStabPass != 1)
                    {
                        if (langIndex >= 0)
                        {
                            TheJobV3.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamID,
                                         HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                         null);
                        }

                        if (subpicIndex >= 0)
                        {
                            TheJobV3.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamID,
                                        HDX4MediaConverter2.EBEStreamEditingMode.ebesemNoModification,
                                        null);
                        }

                    }

                    string strJob;
                    TheJobV3.Get(out strJob);

                    // Queued as a serialized job string; exceptions from Get or AddJobXML
                    // propagate to the caller.
                    oHDX4MediaConverter.AddJobXML(strJob);
                }
            }
        }


        // Windows XP might not load ocx correctly
        public void AddAudioFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring, string metatitle, string metaartist, string metaalbum, string metacomment, double cutstart, double cutstop)
        {
            // Same naming loop and reservation as the video methods.
            string strOutputFile = System.IO.Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo fiOutputFile = new FileInfo(strOutputFile);

            int iNumber = 0;
            while (fiOutputFile.Exists == true || oQueuedTargets.Contains(strOutputFile))
            {
                iNumber++;
                strOutputFile = Path.Combine(outputpath, filename + " " + iNumber + "." + fileextension);
                fiOutputFile = new FileInfo(strOutputFile);
            }
            oQueuedTargets.Add(strOutputFile);

            // Same cut rule as AddVideoFile, with 0 and -1 when no valid cut is given.
            double start = 0;
            double stop = -1;

            if (cutstop > 0 && (cutstop - cutstart) > 0)
            {
                start = cutstart;
                stop = cutstop;
            }


            CHDX4MediaConverterJobImpl TheJob = new CHDX4MediaConverterJobImpl();

            TheJob.SetProfile(profilestring);

            // The input's extension includes the leading dot, for example ".cda", and the match is
            // case-sensitive.
            FileInfo fiInputFile = new FileInfo(inputfile);

            // see HDX4MediaConverter2.chm -> CreateAudioCDJob
            string extension = fiInputFile.Extension;
            if (extension.Contains("cda"))
            {
                // get number
                string TrackString = inputfile;

                // The track number is taken from the name. Trace for "Track05.cda": cutting
                // through "Track" leaves "05.cda", and cutting from the last dot leaves "05". If
                // "Track" is missing, LastIndexOf gives -1, so the first 4 characters are removed.
                TrackString = TrackString.Remove(0,TrackString.LastIndexOf("Track") + 5);
                TrackString = TrackString.Remove(TrackString.LastIndexOf("."));

                // Convert.ToInt32 throws FormatException for non-digit text. The throw happens
                // outside the try block, so it reaches the caller.
                int TrackNumber = Convert.ToInt32(TrackString, 10);

                // For m4r targets the range is fixed at 0 to 30 seconds, and any cut the caller
                // gave is ignored.
                if (fileextension.Contains("m4r"))
                {
                    // The job takes a zero-based track. For example, "Track05" becomes 4.
                    TheJob.CreateAudioCDJob(strOutputFile, inputfile, TrackNumber - 1, 0, 30);   // max 30 sec
                }
                else
                {
                    TheJob.CreateAudioCDJob(strOutputFile, inputfile, TrackNumber - 1, start, stop);
                }
            }
            else
            {
                if (fileextension.Contains("m4r"))
                {
                    TheJob.CreateFileJob(strOutputFile, inputfile,0,30); // max 30 sec
                }
                else
                {
                    TheJob.CreateFileJob(strOutputFile, inputfile, start, stop);
                }           
            }

            // Only audio stream 0 is added, so the job carries no video.
            TheJob.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);

            try
            {
                // Failures are reported through the error event with code 0 and are not rethrown.
                oHDX4MediaConverter.AddJob(TheJob);

            }
            catch (Exception ex)
            {
                OnHDX4MediaConverterError(0, ex.Message);
            }
        }

        // Windows XP might not load ocx correctly
        public void AddAudioDVD(string inputpath, int title, string outputpath, double start, double stop,
            int langIndex, int subpicIndex,
            string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            // Same naming loop and reservation as the other Add methods.
            string strOutputFile = Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo fiOutputFile = new FileInfo(strOutputFile);

            int iNumber = 0;
            while (fiOutputFile.Exists == true || oQueuedTargets.Contains(strOutputFile))
            {
                iNumber++;
                strOutputFile = Path.Combine(outputpath, filename + " " + iNumber + "." + fileextension);
                fiOutputFile = new FileInfo(strOutputFile);
            }
            oQueuedTargets.Add(strOutputFile);


            CHDX4MediaConverterJobImpl TheJob = new CHDX4MediaConverterJobImpl();

            TheJob.SetProfile(profilestring);

            // The caller's title range is the default, and a valid cut replaces it.
            double dstart = start;
            double dstop = stop;

            if (cutstop > 0 && (cutstop - cutstart) > 0)
            {
                dstart = cutstart;
                dstop = cutstop;
            }

            // For m4r targets the length is clamped to 30 seconds. Trace: start 10, stop 100 gives
            // stop 40. A range of 30 or less, or a negative stop like -1, is left as is.
            if (fileextension.Contains("m4r")) // for iPhone ringtones
            {
                // limit to 30 sec
                if ((dstop - dstart) > 30)
                    dstop = dstart + 30;
            }

            // Only audio and subpicture streams are added below; no video stream goes into this
            // job.
            TheJob.CreateDVDJob(strOutputFile, inputpath, title, dstart, dstop);

            if (langIndex >= 0)
                TheJob.AddAudioStream(langIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);

            if (subpicIndex >= 0)
                TheJob.AddSubpictureStream(subpicIndex, HDX4MediaConverter2.EBEStreamIDType.ebesidtStreamIndex);


            // AddJob failures become an error event with code 0 and also set bErrorConvert.
            try
            {
                oHDX4MediaConverter.AddJob(TheJob);

            }
            catch (Exception ex)
            {
                OnHDX4MediaConverterError(0, ex.Message);
            }
        }

        /// <summary>
        /// Resets the flags and reservations, then starts encoding the jobs queued so far.
        /// </summary>
        public void Run()
        {
            bAbortConvert = false;
            bErrorConvert = false;
            // Clearing the set frees every reserved name. From here on, only files already on disk
            // block a name in later Add calls.
            oQueuedTargets.Clear();

            try
            {
                // EncRun encodes whatever the Add methods queued; progress and completion arrive
                // through the handlers attached in InitializeHDX4MediaConverter.
                oHDX4MediaConverter.EncRun();
            }
            catch (Exception ex)
            {
                // When EncRun throws, the error event is raised first and then a stop event with
                // code 0. This lets subscribers waiting for a stop still get one.
                OnHDX4MediaConverterError(0, ex.Message);
                OnHDX4MediaConverterStop(0);
            }
        }

        /// <summary>
        /// Marks the run as aborted before asking the component to stop, so the flag is already
        /// true even if EncStop fails.
        /// </summary>
        public void Abort()
        {
            bAbortConvert = true;

            try
            {
                // Exceptions from EncStop are swallowed, so Abort never throws and no error event
                // is raised for a failed stop.
                oHDX4MediaConverter.EncStop();
            }
            catch (Exception)
            {
               
            }
        }
    }

}
