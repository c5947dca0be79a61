/*
 * Carries the values of one PRPA_IN302012UV message and renders them as a single XML string. The
 * string holds a fixed header, an encounter id, a patient id, and two located sections, location1
 * and location2. Each section has a low time and a chain of one location plus three nested places.
 * The constructor blanks every property, the caller fills what it knows, and ToString reads the
 * properties and assembles the markup. Device ids, processing code and acknowledgement code are
 * hard-coded, so instances differ only in their property values.
 */
using System.Linq;
using System.Security;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    /// <summary>
    /// The properties accept any string; there is no format, length or presence check, and escaping
    /// is the only change made on output.
    /// </summary>
    public  class PRPA_IN302012UV
    {
        /// <summary>
        /// Each of the string properties is initialised to an empty string before use. A message
        /// built from a fresh instance is therefore complete in structure, with empty values such
        /// as value="" wherever nothing was set.
        /// </summary>
        public PRPA_IN302012UV()
        {
            this.id = "";
            this.creationTime = "";
            this.encounterEventid = "";
            this.encounterEventiditem = "";
            this.subjectencounterEventiditem = "";
            this.patientiditem = "";
            this.location1timelow = "";
            this.serviceDeliveryLocationlocationiditem = "";
            this.serviceDeliveryLocationlocationname = "";
            this.locatedEntityHasPartslocatedPlaceid = "";
            this.locatedEntityHasPartslocatedPlacenameitem = "";
            this.locatedPlaceid = "";
            this.locatedPlacename = "";
            this.locatedPlacelocatedEntityHasPartsid = "";
            this.locatedPlacelocatedEntityHasPartsname = "";
            this.location2timelow = "";
            this.location2locationid = "";
            this.location2locationname = "";
            this.location2locatedEntityHasPartslocatedPlaceid = "";
            this.location2locatedEntityHasPartslocatedPlacename = "";
            this.location2serviceDeliveryLocationid = "";
            this.location2serviceDeliveryLocationname = "";
            this.location2serviceDeliveryLocationlocationid = "";
            this.location2serviceDeliveryLocationlocationname = "";
        }

        /// <summary>
        /// Placed as the extension of the top-level id, under root 2.16.156.10011.2.5.1.1.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Written unchanged, apart from escaping, into the value attribute of creationTime; the
        /// caller decides the timestamp format.
        /// </summary>
        public string creationTime { get; set; }
        /// <summary>
        /// Supplies the extension of the encounterEvent id item, root 2.16.156.10011.1.12.
        /// </summary>
        public string encounterEventid { get; set; }
        public string encounterEventiditem { get; set; }
        public string subjectencounterEventiditem { get; set; }
        /// <summary>
        /// Supplies the extension of the patient id item, root 2.16.156.10011.2.5.1.4.
        /// </summary>
        public string patientiditem { get; set; }
        /// <summary>
        /// Written as the low value of the time element of location1.
        /// </summary>
        public string location1timelow { get; set; }
        /// <summary>
        /// Together with the following name property, fills the outer location of location1: id
        /// root 2.16.156.10011.1.26 plus one name part.
        /// </summary>
        public string serviceDeliveryLocationlocationiditem { get; set; }
        public string serviceDeliveryLocationlocationname { get; set; }
        /// <summary>
        /// Id and name for the first place nested under that location, root 2.16.156.10011.1.27.
        /// </summary>
        public string locatedEntityHasPartslocatedPlaceid { get; set; }
        public string locatedEntityHasPartslocatedPlacenameitem { get; set; }
        /// <summary>
        /// Id and name for the second nested place, root 2.16.156.10011.1.21.
        /// </summary>
        public string locatedPlaceid { get; set; }
        public string locatedPlacename { get; set; }
        /// <summary>
        /// Id and name for the deepest place in location1, root 2.16.156.10011.1.22.
        /// </summary>
        public string locatedPlacelocatedEntityHasPartsid { get; set; }
        public string locatedPlacelocatedEntityHasPartsname { get; set; }
        /// <summary>
        /// The location2 properties are consumed in this order by depth: time low, outer location,
        /// then nested places at roots 1.27, 1.21 and 1.22 under 2.16.156.10011.
        /// </summary>
        public string location2timelow { get; set; }
        public string location2locationid { get; set; }
        public string location2locationname { get; set; }
        public string location2locatedEntityHasPartslocatedPlaceid { get; set; }
        public string location2locatedEntityHasPartslocatedPlacename { get; set; }
        /// <summary>
        /// Although named after serviceDeliveryLocation, this pair lands in the second nested
        /// locatedPlace of location2 with root 2.16.156.10011.1.21; the serviceDeliveryLocation
        /// element itself carries no values.
        /// </summary>
        public string location2serviceDeliveryLocationid { get; set; }
        public string location2serviceDeliveryLocationname { get; set; }
        /// <summary>
        /// This pair lands in the deepest locatedPlace of location2, root 2.16.156.10011.1.22.
        /// </summary>
        public string location2serviceDeliveryLocationlocationid { get; set; }
        public string location2serviceDeliveryLocationlocationname { get; set; }


        /// <summary>
        /// Produces the markup by appending fixed fragments and formatted values to a StringBuilder
        /// in exact document order. There is no XML writer, so a missing or reordered closing
        /// fragment silently yields malformed output. SecurityElement.Escape runs on every value
        /// and converts &lt;, &gt;, &amp;, " and ' to entities. For example, a locatedPlacename of
        /// Ward "B" is written as value="Ward &amp;quot;B&amp;quot;", which keeps the attribute
        /// intact.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strFormat = new StringBuilder();
            // Only the xsi prefix is declared, with no default namespace, so none of the elements
            // written here belong to a namespace.
            strFormat.Append(@"<PRPA_IN302012UV ITSVersion=""XML_1.0"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">");
            strFormat.Append(@"<!--id-消息流水号-->");
            strFormat.AppendFormat(@"<id root=""2.16.156.10011.2.5.1.1"" extension=""{0}""/>", SecurityElement.Escape(id));
            strFormat.Append(@"<!--creationTime-消息创建时间-->");
            strFormat.AppendFormat(@"<creationTime value=""{0}""/>", SecurityElement.Escape(creationTime));
            strFormat.Append(@"<!--interactionId-消息的服务标识-->");
            // This extension spells out the root element's name and must be kept in step with the
            // root tag written above.
            strFormat.Append(@"<interactionId root=""2.16.156.10011.2.5.1.2"" extension=""PRPA_IN302012UV""/>");
            strFormat.Append(@"<!--processingCode-处理代码。标识此消息是否是产品、训练、调试系统的一部分。D：调试；P：产品；T：训练-->");
            strFormat.Append(@"<processingCode code=""P""/>");
            strFormat.Append(@"<!--processingModeCode-处理模型代码。定义此消息是一个文档处理还是一个初始装载的一部分。A：存档；I：初始装载；R：从存档中恢复；T：当前处理，间隔传递。-->");
            // processingModeCode carries no code attribute, and no property sets one.
            strFormat.Append(@"<processingModeCode/>");
            strFormat.Append(@"<!--acceptAckCode-接收确认类型 AL：总是确认；NE：从不确认；ER：仅在错误/或拒绝时确认；SU：仅在成功完成时确认。-->");
            strFormat.Append(@"<acceptAckCode code=""AL""/>");
            strFormat.Append(@"<receiver typeCode=""RCV"">");
            strFormat.Append(@"<device classCode=""DEV"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            // The receiver and sender ids are hard-coded extensions, so every instance reports the
            // same devices; they cannot be set through a property.
            strFormat.Append(@"<item root=""2.16.156.10011.2.5.1.3"" extension=""1111""/>");
            strFormat.Append(@"</id>");
            strFormat.Append(@"</device>");
            strFormat.Append(@"</receiver>");
            strFormat.Append(@"<sender typeCode=""SND"">");
            strFormat.Append(@"<device classCode=""DEV"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.Append(@"<item root=""2.16.156.10011.2.5.1.3"" extension=""222""/>");
            strFormat.Append(@"</id>");
            strFormat.Append(@"</device>");
            strFormat.Append(@"</sender>");
            // The controlActProcess, subject and encounterEvent elements opened here are closed
            // only at the very end, which places the patient subject and both location sections
            // inside encounterEvent.
            strFormat.Append(@"<controlActProcess classCode=""STC"" moodCode=""APT"">");
            strFormat.Append(@"<subject typeCode=""SUBJ"">");
            strFormat.Append(@"<encounterEvent classCode=""ENC"" moodCode=""EVN"">");
            strFormat.Append(@"<!--住院号-->");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.12"" extension=""{0}""/>", SecurityElement.Escape(encounterEventid));
            strFormat.Append(@"</id>");
            // The inner subject is typed SBJ, unlike the SUBJ of the enclosing subject, and
            // contains just the patient id.
            strFormat.Append(@"<subject typeCode=""SBJ"">");
            strFormat.Append(@"<patient classCode=""PAT"">");
            strFormat.Append(@"<id>");
            strFormat.Append(@"<!--PatientID-->");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.2.5.1.4"" extension=""{0}""/>", SecurityElement.Escape(patientiditem));
            strFormat.Append(@"</id>");
            strFormat.Append(@"</patient>");
            strFormat.Append(@"</subject>");
            strFormat.Append(@"<!--转入科室信息-->");
            // location1, typed DST, takes its time and four levels of place data from the
            // properties that lack the location2 prefix.
            strFormat.Append(@"<location1 typeCode=""DST"">");
            strFormat.Append(@"<!--转入日期时间-->");
            strFormat.Append(@"<time>");
            strFormat.AppendFormat(@"<low value=""{0}""/>", SecurityElement.Escape(location1timelow));
            strFormat.Append(@"</time>");
            // An empty statusCode is always emitted; no property fills it.
            strFormat.Append(@"<statusCode/>");
            strFormat.Append(@"<serviceDeliveryLocation classCode=""SDLOC"">");
            strFormat.Append(@"<location classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.26"" extension=""{0}""/>", SecurityElement.Escape(serviceDeliveryLocationlocationiditem));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(serviceDeliveryLocationlocationname));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            // From here three locatedEntityHasParts elements, each wrapping a locatedPlace, are
            // nested before any closes. The id root depends on depth: 1.27, 1.21 and then 1.22
            // under 2.16.156.10011.
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.27"" extension=""{0}""/>", SecurityElement.Escape(locatedEntityHasPartslocatedPlaceid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(locatedEntityHasPartslocatedPlacenameitem));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.21"" extension=""{0}""/>", SecurityElement.Escape(locatedPlaceid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(locatedPlacename));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.22"" extension=""{0}""/>", SecurityElement.Escape(locatedPlacelocatedEntityHasPartsid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(locatedPlacelocatedEntityHasPartsname));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            // These six closing tags unwind the three nested place levels from the deepest
            // outward, followed by location, serviceDeliveryLocation and location1. Any level
            // added or removed above must be matched here to keep the XML well-formed.
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</location>");
            strFormat.Append(@"</serviceDeliveryLocation>");
            strFormat.Append(@"</location1>");
            strFormat.Append(@"<!--转出科室信息-->");
            // location2, typed LOC, uses the same element tree and id roots as location1 but reads
            // only location2-prefixed properties.
            strFormat.Append(@"<location2 typeCode=""LOC"">");
            strFormat.Append(@"<!--转出日期时间-->");
            strFormat.Append(@"<time>");
            strFormat.AppendFormat(@"<low value=""{0}""/>", SecurityElement.Escape(location2timelow));
            strFormat.Append(@"</time>");
            strFormat.Append(@"<statusCode/>");
            strFormat.Append(@"<serviceDeliveryLocation classCode=""SDLOC"">");
            strFormat.Append(@"<location classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.26"" extension=""{0}""/>", SecurityElement.Escape(location2locationid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(location2locationname));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.27"" extension=""{0}""/>", SecurityElement.Escape(location2locatedEntityHasPartslocatedPlaceid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(location2locatedEntityHasPartslocatedPlacename));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.21"" extension=""{0}""/>", SecurityElement.Escape(location2serviceDeliveryLocationid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(location2serviceDeliveryLocationname));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            strFormat.Append(@"<locatedEntityHasParts classCode=""LOCE"">");
            strFormat.Append(@"<locatedPlace classCode=""PLC"" determinerCode=""INSTANCE"">");
            strFormat.Append(@"<id>");
            strFormat.AppendFormat(@"<item root=""2.16.156.10011.1.22"" extension=""{0}""/>", SecurityElement.Escape(location2serviceDeliveryLocationlocationid));
            strFormat.Append(@"</id>");
            strFormat.Append(@"<name>");
            strFormat.Append(@"<item>");
            strFormat.AppendFormat(@"<part value=""{0}""/>", SecurityElement.Escape(location2serviceDeliveryLocationlocationname));
            strFormat.Append(@"</item>");
            strFormat.Append(@"</name>");
            // location2 unwinds in the same deepest-first order as location1.
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</locatedPlace>");
            strFormat.Append(@"</locatedEntityHasParts>");
            strFormat.Append(@"</location>");
            strFormat.Append(@"</serviceDeliveryLocation>");
            strFormat.Append(@"</location2>");
            // Closes encounterEvent, the outer subject, controlActProcess and the root, in the
            // reverse of the order in which they were opened.
            strFormat.Append(@"</encounterEvent>");
            strFormat.Append(@"</subject>");
            strFormat.Append(@"</controlActProcess>");
            strFormat.Append(@"</PRPA_IN302012UV>");
            // The returned text has no XML declaration and no whitespace between elements.
            return strFormat.ToString();
        }
        
    }
}
