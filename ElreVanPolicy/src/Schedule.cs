/*
 * Holds the settings for when a package runs again, and converts them to and from a Schedule XML
 * element with six child elements that hold each setting as text. LoadXml reads back what
 * GetXmlElement writes, using enum names and True/False strings. A separate static helper checks
 * whether two times lie within 45 minutes of each other.
 */
using System;
using System.Xml;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
	public class Schedule
	{
        private ScheduleType myScheduleType;
        /// <summary>
        /// By default the package runs at startup or logon and on the refresh cycle, with no
        /// specific time selected.
        /// </summary>
        private bool startupOrLogon = true;
        private bool refreshCycle = true;
        private bool isTimeSelected = false;
        /// <summary>
        /// Set when the object is constructed, so a Schedule that was never loaded carries its
        /// creation time.
        /// </summary>
        private DateTime time = System.DateTime.Now;
        private bool runEvenIfNetworkNotReachable = false;

        public ScheduleType MyScheduleType
        {
            get
            {
                return myScheduleType;
            }
            set
            {
                myScheduleType = value;
            }
        }


        public bool StartupOrLogon
        {
            get
            {
                return startupOrLogon;
            }
            set
            {
                startupOrLogon = value;
            }

        }

        public bool RefreshCycle
        {
            get
            {
                return refreshCycle;
            }
            set
            {
                refreshCycle = value;
            }

        }

        public bool IsTimeSelected
        {
            get
            {
                return isTimeSelected;
            }
            set
            {
                isTimeSelected = value;
            }

        }

        public DateTime Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }

        public bool RunEvenIfNetworkNotReachable
        {
            get
            {
                return runEvenIfNetworkNotReachable;
            }
            set
            {
                runEvenIfNetworkNotReachable = value;
            }
        }

		public Schedule()
		{
		}

        public XmlElement GetXmlElement(XmlDocument xmlDocument)
        {
            Tracer.LogEntrace();
            XmlElement retXmlElement = xmlDocument.CreateElement("Schedule");

            XmlWrapper.AddElement(xmlDocument, retXmlElement, "ScheduleType", MyScheduleType.ToString());
            XmlWrapper.AddElement(xmlDocument, retXmlElement, "StartupOrLogon", StartupOrLogon.ToString());
            XmlWrapper.AddElement(xmlDocument, retXmlElement, "RefreshCycle", RefreshCycle.ToString());
            XmlWrapper.AddElement(xmlDocument, retXmlElement, "IsTimeSelected", IsTimeSelected.ToString());
            // Written with DateTime.ToString, so the text follows the current culture's format and
            // drops fractions of a second; a loaded Time can therefore differ from the saved one
            // by under a second.
            XmlWrapper.AddElement(xmlDocument, retXmlElement, "Time", Time.ToString());
            XmlWrapper.AddElement(xmlDocument, retXmlElement, "RunEvenIfNetworkNotReachable", RunEvenIfNetworkNotReachable.ToString());

            Tracer.LogExit();
            return retXmlElement;
        }

        public static Schedule LoadXml(XmlElement xmlElement)
        {
            Tracer.LogEntrace();

            Schedule retSchedule = new Schedule();

            // Each setting is read from the first descendant with that tag name. A missing element
            // makes Item(0) return null, so reading InnerText throws NullReferenceException;
            // unrecognised text throws from Enum.Parse or Boolean.Parse.
            retSchedule.MyScheduleType = (ScheduleType)Enum.Parse(typeof(ScheduleType), xmlElement.GetElementsByTagName("ScheduleType").Item(0).InnerText);
            retSchedule.StartupOrLogon = Boolean.Parse(xmlElement.GetElementsByTagName("StartupOrLogon").Item(0).InnerText);
            retSchedule.RefreshCycle = Boolean.Parse(xmlElement.GetElementsByTagName("RefreshCycle").Item(0).InnerText);
            retSchedule.IsTimeSelected = Boolean.Parse(xmlElement.GetElementsByTagName("IsTimeSelected").Item(0).InnerText);
            retSchedule.Time = DateTime.Parse(xmlElement.GetElementsByTagName("Time").Item(0).InnerText);
            retSchedule.RunEvenIfNetworkNotReachable = Boolean.Parse(xmlElement.GetElementsByTagName("RunEvenIfNetworkNotReachable").Item(0).InnerText);

            Tracer.LogExit();
            return retSchedule;
        }

        // static functions.
        public static bool IsDateTimeDiffWithIn45Mins(DateTime time1, DateTime time2)
        {
            Tracer.LogEntrace(time1, time2);
            // The check is inclusive at 45 minutes in either direction and ignores which time is
            // later: a gap of 2700 s or -2700 s gives true, and 2701 s gives false.
            bool result = false;
            // Dividing by TicksPerSecond gives whole seconds, truncated toward zero; e.g. a gap
            // of 2,700.9 s becomes 2700.
            long diff = (time1.Ticks - time2.Ticks) / TimeSpan.TicksPerSecond; // secs
            // 2700 secs = 45 mins
            const long DIFF = 2700 + 1;
            // 45 mins +/-
            if (diff < DIFF && diff > -DIFF)
                result = true;
            Tracer.LogExit(result);
            return result;
        }
	}
}
