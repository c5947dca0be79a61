/*
 * Twelve categories numbered explicitly from 1 to 12, so default(DataType), which is 0, matches no
 * named member.
 */
namespace HISWebService.ServiceforHLHT
{
    public enum DataType
    {
        Sex = 1,
        Marital = 2,
        EthnicGroup = 3,
        Beneficiary = 4,
        Occupation = 5,
        ProfessionalTitle = 6,
        DoctorProjectsType = 7,
        UseOfMedicine = 8,
        PatType = 9,
        Diagnose = 10,
        Dosage = 11,
        PresType = 12
    }
}
