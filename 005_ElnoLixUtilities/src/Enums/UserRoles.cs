/*
 * Defines fifteen user roles, each paired with a Description label whose wording does not always
 * follow the member name.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Values are explicit from 1 to 15; the number does not rank the role, since the basic and
    /// specialist system administrator roles (5 to 11) come after SystemAdministrator.
    /// </summary>
    public enum UserRoles
    {
        [Description("Regular User")]
        RegularUser = 1,

        [Description("Super user")]
        SuperUser = 2,

        [Description("Administrator")]
        Administrator = 3,

        [Description("System Administrator")]
        SystemAdministrator = 4,

        /// <summary>
        /// Values 5 to 11 share the "System Administrator - " label prefix, one per area, while
        /// their names use the shorter SysAdmin prefix.
        /// </summary>
        [Description("System Administrator - Basic")]
        SysAdminBasic = 5,

        [Description("System Administrator - Production")]
        SysAdminProduction = 6,

        [Description("System Administrator - Support")]
        SysAdminSupport = 7,

        [Description("System Administrator - Sales")]
        SysAdminSales = 8,

        [Description("System Administrator - Finance")]
        SysAdminFinance = 9,

        [Description("System Administrator - Operations")]
        SysAdminOperations = 10,

        [Description("System Administrator - Receive")]
        SysAdminReceive = 11,

        /// <summary>
        /// InternalAdministrator at 12 sits between the SysAdmin group and ReadOnlySystemAdmin,
        /// whose label still begins "System Administrator -" though its name puts ReadOnly first.
        /// </summary>
        [Description("Internal Administrator")]
        InternalAdministrator = 12,

        [Description("System Administrator - Read only")]
        ReadOnlySystemAdmin = 13,

        [Description("Auditor")]
        Auditor = 14,

        [Description("Representative")]
        Representative = 15
    }
}
