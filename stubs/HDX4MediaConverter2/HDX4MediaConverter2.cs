// Stand-in for the batch encoder HDX4MediaConverter2, the maker's engine, which is not to be had.
// It converts nothing: it records each job (profile, source, target, part, streams and the
// processor's filters with their settings) as XML, rejects a job without a profile, and EncRun
// writes that description into the job's target file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace HDX4MediaConverter2
{
    #region enums

    /// <summary>
    /// The two converters spell each value two ways; both names stand for one value.
    /// </summary>
    public enum EBEStreamIDType
    {
        ebesidtStreamIndex,
        ebesidtStreamID,
        EBE_STRM_IDTYPE_INDEX = ebesidtStreamIndex,
        EBE_STRM_IDTYPE_ID = ebesidtStreamID
    }

    public enum EBEStreamEditingMode
    {
        ebesemNoModification,
        EBE_STREAM_MODE_BASIC = ebesemNoModification
    }

    public enum EBEProcessingStreamType
    {
        ebestmProcessVideo,
        EPROCTYPE_VIDEO_STREAM = ebestmProcessVideo
    }

    public enum EBEProcessingFilterType
    {
        ebepfVideoEnhancer,
        ebepfVideoRotator,
        ebepfVideo3D,
        ebepfVideoStabilisation,
        EBE_FILTERID_ENHANCER = ebepfVideoEnhancer,
        EBE_FILTERID_VIDEOROTATOR = ebepfVideoRotator,
        EBE_FILTERID_3DFILTER = ebepfVideo3D
    }

    /// <summary>
    /// The callers cast a number to it; the stand-in records that number.
    /// </summary>
    public enum EBEPF3DMode
    {
    }

    public enum EBEPFStabilisationMode
    {
        ebepfsmSmoothRough
    }

    /// <summary>
    /// The callers cast the stabilisation level less one to it.
    /// </summary>
    public enum EBEPFStabilisationStrength
    {
    }

    public enum EBEPFRotationMode
    {
        ebepfrmCCR,
        ebepfrmCR,
        ebepfrm180,
        EPFRM_Rotate90 = ebepfrmCCR,
        EPFRM_Rotate270 = ebepfrmCR,
        EPFRM_Rotate180 = ebepfrm180
    }

    public enum EBEPFRotationPlacingMode
    {
        ebepfrpmNone,
        EPFRRM_Zoom
    }

    #endregion

    #region processors and filters

    public interface IHDX4MediaConverterProcessorJob
    {
        void AddFilter(IHDX4MediaConverterFilter filter);
    }

    public interface IHDX4MediaConverterFilter
    {
        void GetDescription(out string strDisplayName, out string strDescription, out EBEProcessingFilterType eType);
        void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones);
    }

    public interface IHDX4MediaConverterFiltersSettingsZones
    {
        void AddZone(double dStart, double dStop, out IHDX4MediaConverterFiltersSettings settings);
    }

    public interface IHDX4MediaConverterFiltersSettings
    {
        void GetID(out EBEProcessingFilterType eType);
    }

    public interface IHDX4MCFVideoEnhancerSettings : IHDX4MediaConverterFiltersSettings
    {
        void SetAutoColorBalance(bool bAuto);
        void SetEnhancementStrength(uint uStrength);
    }

    public interface IHDX4MCFVideo3DSettings : IHDX4MediaConverterFiltersSettings
    {
        void Set3DMode(EBEPF3DMode eMode);
        void SetFlip(bool bFlip);
        void SetBrightness(int iBrightness);
        void SetDepthEffect(int iDepth);
        void SetFrameOffset(int iFrames);
        void SetFeatureCount(int iCount);
    }

    public interface IHDX4MCFVideoStabilisationSettings : IHDX4MediaConverterFiltersSettings
    {
        void SetSecondPass(bool bSecondPass);
        void SetStabMode(EBEPFStabilisationMode eMode);
        void SetLopassStrength(EBEPFStabilisationStrength eStrength);
        void SetFeatureCount(int iCount);
        void SetDrawMotion(bool bDraw);
        void SetResize(bool bResize);
        void SetTempPath(string strPath);
    }

    public interface IHDX4MCFVideoRotarorSettings : IHDX4MediaConverterFiltersSettings
    {
        void SetRotationMode(EBEPFRotationMode eMode, EBEPFRotationPlacingMode ePlacing);
    }

    public class HDX4MediaConverterProcessorManager
    {
        public void CreateProcessor(EBEProcessingStreamType eType, out IHDX4MediaConverterProcessorJob processor)
        {
            processor = new HDX4MediaConverterProcessor(eType);
        }

        public void CreateFilter(EBEProcessingFilterType eType, out IHDX4MediaConverterFilter filter)
        {
            filter = new HDX4MediaConverterFilter(eType);
        }
    }

    /// <summary>
    /// Holds its filters in the order they are added.
    /// </summary>
    internal class HDX4MediaConverterProcessor : IHDX4MediaConverterProcessorJob
    {
        internal XElement xProcessor;

        internal HDX4MediaConverterProcessor(EBEProcessingStreamType eType)
        {
            xProcessor = new XElement("Processor", new XAttribute("Type", eType));
        }

        public void AddFilter(IHDX4MediaConverterFilter filter)
        {
            xProcessor.Add(((HDX4MediaConverterFilter)filter).xFilter);
        }
    }

    internal class HDX4MediaConverterFilter : IHDX4MediaConverterFilter, IHDX4MediaConverterFiltersSettingsZones
    {
        internal XElement xFilter;
        private EBEProcessingFilterType m_eType;

        internal HDX4MediaConverterFilter(EBEProcessingFilterType eType)
        {
            m_eType = eType;
            xFilter = new XElement("Filter", new XAttribute("Type", eType));
        }

        public void GetDescription(out string strDisplayName, out string strDescription, out EBEProcessingFilterType eType)
        {
            strDisplayName = m_eType.ToString();
            strDescription = m_eType.ToString();
            eType = m_eType;
        }

        public void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones)
        {
            zones = this;
        }

        public void AddZone(double dStart, double dStop, out IHDX4MediaConverterFiltersSettings settings)
        {
            HDX4MediaConverterFilterSettings zone = new HDX4MediaConverterFilterSettings(m_eType, dStart, dStop);
            xFilter.Add(zone.xZone);
            settings = zone;
        }
    }

    /// <summary>
    /// One zone's settings; each Set call records its value as an attribute, a later call
    /// replacing an earlier one.
    /// </summary>
    internal class HDX4MediaConverterFilterSettings : IHDX4MCFVideoEnhancerSettings, IHDX4MCFVideo3DSettings,
        IHDX4MCFVideoStabilisationSettings, IHDX4MCFVideoRotarorSettings
    {
        internal XElement xZone;
        private EBEProcessingFilterType m_eType;

        internal HDX4MediaConverterFilterSettings(EBEProcessingFilterType eType, double dStart, double dStop)
        {
            m_eType = eType;
            xZone = new XElement("Zone", new XAttribute("Start", dStart), new XAttribute("Stop", dStop));
        }

        public void GetID(out EBEProcessingFilterType eType)
        {
            eType = m_eType;
        }

        public void SetAutoColorBalance(bool bAuto) { xZone.SetAttributeValue("AutoColorBalance", bAuto); }
        public void SetEnhancementStrength(uint uStrength) { xZone.SetAttributeValue("EnhancementStrength", uStrength); }
        public void Set3DMode(EBEPF3DMode eMode) { xZone.SetAttributeValue("Mode3D", eMode); }
        public void SetFlip(bool bFlip) { xZone.SetAttributeValue("Flip", bFlip); }
        public void SetBrightness(int iBrightness) { xZone.SetAttributeValue("Brightness", iBrightness); }
        public void SetDepthEffect(int iDepth) { xZone.SetAttributeValue("DepthEffect", iDepth); }
        public void SetFrameOffset(int iFrames) { xZone.SetAttributeValue("FrameOffset", iFrames); }
        public void SetFeatureCount(int iCount) { xZone.SetAttributeValue("FeatureCount", iCount); }
        public void SetSecondPass(bool bSecondPass) { xZone.SetAttributeValue("SecondPass", bSecondPass); }
        public void SetStabMode(EBEPFStabilisationMode eMode) { xZone.SetAttributeValue("StabMode", eMode); }
        public void SetLopassStrength(EBEPFStabilisationStrength eStrength) { xZone.SetAttributeValue("LopassStrength", eStrength); }
        public void SetDrawMotion(bool bDraw) { xZone.SetAttributeValue("DrawMotion", bDraw); }
        public void SetResize(bool bResize) { xZone.SetAttributeValue("Resize", bResize); }
        public void SetTempPath(string strPath) { xZone.SetAttributeValue("TempPath", strPath); }

        public void SetRotationMode(EBEPFRotationMode eMode, EBEPFRotationPlacingMode ePlacing)
        {
            xZone.SetAttributeValue("RotationMode", eMode);
            xZone.SetAttributeValue("PlacingMode", ePlacing);
        }
    }

    #endregion

    #region jobs

    /// <summary>
    /// What both job kinds share: the job's description and its streams.
    /// </summary>
    public abstract class HDX4MediaConverterJobRecord
    {
        internal XElement xJob = new XElement("Job");

        protected void AddStream(string strKind, long lIndex, EBEStreamIDType eIDType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob processor)
        {
            XElement xStream = new XElement("Stream", new XAttribute("Kind", strKind), new XAttribute("Index", lIndex),
                new XAttribute("IDType", eIDType), new XAttribute("Mode", eMode));
            if (processor != null)
                xStream.Add(((HDX4MediaConverterProcessor)processor).xProcessor);
            xJob.Add(xStream);
        }

        protected void SetSource(string strType, string strSource)
        {
            xJob.SetAttributeValue("Type", strType);
            xJob.SetAttributeValue("Source", strSource);
        }

        protected void SetPart(string strTarget, double dStart, double dStop)
        {
            xJob.SetAttributeValue("Target", strTarget);
            xJob.SetAttributeValue("Start", dStart);
            xJob.SetAttributeValue("Stop", dStop);
        }
    }

    /// <summary>
    /// The simple job: the profile first, then one Create... call, then its streams.
    /// </summary>
    public class CHDX4MediaConverterJobImpl : HDX4MediaConverterJobRecord
    {
        public void SetProfile(string strProfile) { xJob.SetElementValue("Profile", strProfile); }

        public void CreateFileJob(string strTarget, string strSource, double dStart, double dStop)
        {
            SetSource("File", strSource);
            SetPart(strTarget, dStart, dStop);
        }

        public void CreateAudioCDJob(string strTarget, string strSource, int iTrack, double dStart, double dStop)
        {
            SetSource("AudioCD", strSource);
            xJob.SetAttributeValue("Track", iTrack);
            SetPart(strTarget, dStart, dStop);
        }

        public void CreateDVDJob(string strTarget, string strSource, int iTitle, double dStart, double dStop)
        {
            SetSource("DVD", strSource);
            xJob.SetAttributeValue("Title", iTitle);
            SetPart(strTarget, dStart, dStop);
        }

        public void AddVideoStream(int iIndex, EBEStreamIDType eIDType) { AddStream("Video", iIndex, eIDType, EBEStreamEditingMode.ebesemNoModification, null); }
        public void AddAudioStream(int iIndex, EBEStreamIDType eIDType) { AddStream("Audio", iIndex, eIDType, EBEStreamEditingMode.ebesemNoModification, null); }
        public void AddSubpictureStream(int iIndex, EBEStreamIDType eIDType) { AddStream("Subpicture", iIndex, eIDType, EBEStreamEditingMode.ebesemNoModification, null); }
    }

    /// <summary>
    /// The job with processors on its streams; Get gives it as the XML that AddJobXML queues.
    /// </summary>
    public class CHDX4MediaConverterJob2Impl : HDX4MediaConverterJobRecord
    {
        public void CreateFileJob(string strSource) { SetSource("File", strSource); }

        public void CreateDVDJob(string strSource, int iTitle)
        {
            SetSource("DVD", strSource);
            xJob.SetAttributeValue("Title", iTitle);
        }

        public void LoadProfile(string strProfile) { xJob.SetElementValue("Profile", strProfile); }
        public void SetTargetFileName(string strTarget) { xJob.SetAttributeValue("Target", strTarget); }

        public void SelectPart(double dStart, double dStop)
        {
            xJob.SetAttributeValue("Start", dStart);
            xJob.SetAttributeValue("Stop", dStop);
        }

        public void AddVideoStream(uint uIndex, EBEStreamIDType eIDType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob processor) { AddStream("Video", uIndex, eIDType, eMode, processor); }
        public void AddAudioStream(uint uIndex, EBEStreamIDType eIDType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob processor) { AddStream("Audio", uIndex, eIDType, eMode, processor); }
        public void AddSubpictureStream(uint uIndex, EBEStreamIDType eIDType, EBEStreamEditingMode eMode, IHDX4MediaConverterProcessorJob processor) { AddStream("Subpicture", uIndex, eIDType, eMode, processor); }

        public void Get(out string strXml)
        {
            strXml = xJob.ToString();
        }
    }

    #endregion

    #region batch encoder

    public delegate void HDX4MediaConverterStartEventHandler();
    public delegate void HDX4MediaConverterProgressEventHandler(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber,
                                        int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrcDestFileName,
                                        string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber);
    public delegate void HDX4MediaConverterStopEventHandler(int hrCode);
    public delegate void HDX4MediaConverterErrorEventHandler(int hrCode, string strDescription);

    /// <summary>
    /// Queues jobs and works them in order on EncRun, on the calling thread.
    /// </summary>
    public class CHDX4MediaConverterImpl
    {
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_FILE_NOT_FOUND = unchecked((int)0x80070002);

        private List<XElement> m_Jobs = new List<XElement>();
        private volatile bool m_bStop = false;

        public event HDX4MediaConverterStartEventHandler OnEncStart;
        public event HDX4MediaConverterProgressEventHandler OnEncProgress;
        public event HDX4MediaConverterStopEventHandler OnEncStop;
        public event HDX4MediaConverterErrorEventHandler OnEncError;

        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
            AddJobXML(job.xJob.ToString());
        }

        /// <summary>
        /// A job without a profile is rejected.
        /// </summary>
        public void AddJobXML(string strJob)
        {
            XElement xJob = XElement.Parse(strJob);
            if (String.IsNullOrEmpty((string)xJob.Element("Profile")))
                throw new ArgumentException("The job has no profile.");
            m_Jobs.Add(xJob);
        }

        /// <summary>
        /// Takes the whole queue. A job whose source file or folder is missing, or whose target
        /// cannot be written, raises an error and the run goes on with the next one; EncStop ends
        /// the run after the current job. Stop is raised last, with 0.
        /// </summary>
        public void EncRun()
        {
            List<XElement> jobs = new List<XElement>(m_Jobs);
            m_Jobs.Clear();
            m_bStop = false;

            if (OnEncStart != null)
                OnEncStart();

            for (int i = 0; i < jobs.Count && !m_bStop; i++)
            {
                string strSource = (string)jobs[i].Attribute("Source");
                string strTarget = (string)jobs[i].Attribute("Target");
                bool bIsDVD = (string)jobs[i].Attribute("Type") == "DVD";

                if (!File.Exists(strSource) && !Directory.Exists(strSource))
                {
                    RaiseError(E_FILE_NOT_FOUND, "The source " + strSource + " does not exist.");
                    continue;
                }

                try
                {
                    File.WriteAllText(strTarget, jobs[i].ToString());
                }
                catch (Exception e)
                {
                    RaiseError(E_FAIL, e.Message);
                    continue;
                }

                long llSize = new FileInfo(strTarget).Length;
                if (OnEncProgress != null)
                    OnEncProgress((i + 1) * 100 / jobs.Count, 100, 100, i + 1, jobs.Count, llSize, llSize, strTarget,
                                  strSource, bIsDVD ? 0 : 1, bIsDVD ? 1 : 0, 0, 1);
            }

            if (OnEncStop != null)
                OnEncStop(0);
        }

        public void EncStop()
        {
            m_bStop = true;
        }

        private void RaiseError(int hrCode, string strDescription)
        {
            if (OnEncError != null)
                OnEncError(hrCode, strDescription);
        }
    }

    #endregion
}
