/*
 * Declares nested value types that together describe a patient record. P_Patient wraps a
 * P_PatientPerson, which groups identity, telecom, gender, marital, ethnic and occupation codes,
 * an address, other ids, a personal relationship and a provider organization. The outer class
 * itself carries only an Id and a CreationTime string. No behavior is defined: every member is a
 * public field or an auto-property.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class IntercommectionAbs
    {
        public struct  P_Addr
        {
            public string streetAddressLine;  
            public string state;           
            public string city;            
            public string county;          
            public string streetNameBase;
            public string streetName;
            public string houseNumber;
            public string postalCode;
        }
        /// <summary>
        /// A code-value shape with Code, Name, CodeSystemName and CodeSystem. It is a separate type
        /// from the PCode used by the prescription documents.
        /// </summary>
        public struct P_Code
        {
            
            public string Code;
            public string Name;
            public string CodeSystemName;
            public string CodeSystem;
     
        }
        public struct  P_Patient
        {
            public string Id;
            public string StatusCode;
            public string EffectiveTime;
            public P_PatientPerson  PatientPerson;
        }

        public struct P_PatientPerson
        {
            public string Id;
            public string Name;
            public string Telecom;
            public P_Code AdministrativeGender;
            public string BirthTime;
            public P_Addr Addr;
            public P_Code maritalStatus;
            public P_Code ethnicGroup;
            public P_Code occupation;
            public string employerOrganizationName;
            public string employerOrganizationContactPartyTelecom;
            /// <summary>
            /// The only collection in these structs. Copying a P_PatientPerson copies its nested
            /// struct values, but both copies share this list, and in a default instance it stays
            /// null until assigned.
            /// </summary>
            public List<P_asOtherIDs> asOtherIDs;
            public P_personalRelationship personalRelationship;
            public P_providerOrganization providerOrganization;
            public P_Code beneficiary;
            public P_Code assignedEntity;
        }

        public struct  P_asOtherIDs
        {
            public string Id;
            public string scopingOrganizationId;
        }
        public struct  P_personalRelationship
        {
            public string code;
            public string telecom;
            public string name;
        }

        public struct P_providerOrganization
        {
            public string Id;
            public string Name;
            public string Code;
        }
        public string Id { get; set; }

        public string CreationTime { get; set; }
        

    }
}
