/*
 * Names the code categories that crosswalk entries map; entries match by member name as text, so
 * renaming a member orphans saved entries.
 */
namespace RENBEBEX.Integration.Codes
{
    public enum CodeType
    {
        Race,
        Religion,
        MaritalStatus,
        Gender,
        NativeLanguage,
        RelationshipType,
        Facility,
        Unit,
        Room,
        Bed,
        Physician,
        ZenleZaAccount,
        Insurance,
        ContactRole
    }
}
