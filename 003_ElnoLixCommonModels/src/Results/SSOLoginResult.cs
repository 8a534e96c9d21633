/*
 * Result of an SSO login: the user type and an optional last login date.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Results
{
    public class SSOLoginResult
    {
        public MatrixUserTypes MatrixUserType { get; set; }
        public DateTime? LastLoginDate { get; set; }
    }
}
