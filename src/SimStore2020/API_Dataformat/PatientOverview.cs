/*
 * Holds the patient summary in support material: demographics, vital signs with their units, and
 * grouped attachments. FindFileURLs downloads patientPicture and the attachments of the four
 * attachment groups.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class PatientOverview
    {
        public Age age { get; set; }


        public string allergies { get; set; }


        public string bloodPressure { get; set; }


        public ReferencedAttachmentGroup clinicalFindings { get; set; }


        public ReferencedAttachmentGroup diagnostics { get; set; }


        public string gender { get; set; }


        /// <summary>
        /// When absent from the JSON, heartRate and respirationRate stay 0, while text vitals such
        /// as spO2 and bloodPressure stay null.
        /// </summary>
        public long heartRate { get; set; }


        public string heartRhythm { get; set; }


        public Height height { get; set; }


        public string immunizations { get; set; }


        public string majorSupport { get; set; }


        public ReferencedAttachmentGroup medicalHistory { get; set; }


        public string name { get; set; }


        public ReferencedImage patientPicture { get; set; }


        public ReferencedAttachmentGroup providersOrders { get; set; }


        public string race { get; set; }


        public string religion { get; set; }


        public long respirationRate { get; set; }


        public string spO2 { get; set; }


        public Temperature temperature { get; set; }


        public Weight weight { get; set; }
    }
}
