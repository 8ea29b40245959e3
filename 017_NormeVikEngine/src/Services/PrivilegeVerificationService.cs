/*
 * Decides whether the current Windows user belongs to the local built-in Administrators group,
 * running the check inside an ImpersonateHelper scope. It resolves that group's name from its
 * well-known SID through the machine principal context, then finds the group by that name among
 * the entries of the local WinNT directory. It walks the group's members recursively and compares
 * each against the current user's SID. A missing user, a missing group, or any exception during
 * the check is logged and reported as false.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using Evritra.VantageService.Utilities.Impersonate;
using NormeVik.Core.Factories;
using NormeVik.Engine.Interfaces;
using Newtonsoft.Json;

namespace NormeVik.Engine.Services
{
    public class PrivilegeVerificationService : IPrivilegeVerificationService
    {
        private const string groupSchemaClassName = "Group";
        private const string membersPropertyName = "Members";
        private const string localComputerDirectoryPath = @"WinNT://.";

        /// <summary>
        /// The ImpersonateHelper stays alive for the whole check and is disposed once the result
        /// has been computed.
        /// </summary>
        public bool IsUserAdministrator()
        {
            using (new ImpersonateHelper())
            {
                return IsCurrentUserAdministrator();
            }
        }

        private static bool IsCurrentUserAdministrator()
        {
            LoggerFactory.Info<PrivilegeVerificationService>("Start");

            try
            {
                var currentUserName = Environment.UserName;
                // The user SID is taken in string form; it is null when the identity carries no
                // user SID, which the check below treats as an unknown user.
                var currentUserSid = WindowsIdentity.GetCurrent().User?.Value;

                LoggerFactory.Trace<PrivilegeVerificationService>("currentUserName:" + JsonConvert.SerializeObject(currentUserName));
                LoggerFactory.Trace<PrivilegeVerificationService>("currentUserSid:" + JsonConvert.SerializeObject(currentUserSid));

                if (string.IsNullOrEmpty(currentUserName) || string.IsNullOrEmpty(currentUserSid))
                {
                    LoggerFactory.Info<PrivilegeVerificationService>("Unable to get the current user.");
                    LoggerFactory.Info<PrivilegeVerificationService>("End");
                    return false;
                }

                // Only the SID part is compared in CheckMember; the name is carried along but not
                // matched.
                var currentUser = (currentUserName, currentUserSid);

                // The group is looked up by its well-known SID because its display name is
                // localized and differs between system languages.
                var adminGroupName = GetAdministratorsGroupNameBySid();

                if (string.IsNullOrEmpty(adminGroupName))
                {
                    LoggerFactory.Info<PrivilegeVerificationService>("Administrators group name not found.");
                    LoggerFactory.Info<PrivilegeVerificationService>("End");
                    return false;
                }

                using (var root = new DirectoryEntry(localComputerDirectoryPath))
                {
                    // The children are materialized into a list so that the finally block can
                    // dispose every entry, including the ones that were not matched.
                    var children = root.Children.OfType<DirectoryEntry>().ToList();
                    try
                    {
                        var adminGroup = children
                            .Where(group => group.SchemaClassName == groupSchemaClassName)
                            .FirstOrDefault(group => group.Name.Equals(adminGroupName, StringComparison.OrdinalIgnoreCase));
                        // CheckMember runs only when a group of that name exists; otherwise the
                        // user is not an administrator.
                        var isAdmin = adminGroup != null && CheckMember(adminGroup, currentUser);

                        LoggerFactory.Trace<PrivilegeVerificationService>($"{nameof(isAdmin)}:{isAdmin}");

                        LoggerFactory.Info<PrivilegeVerificationService>("End");
                        return isAdmin;
                    }
                    finally
                    {
                        foreach (var child in children)
                        {
                            child.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<PrivilegeVerificationService>("An unexpected error occurred while checking if the current user is an Administrator", e);
                LoggerFactory.Info<PrivilegeVerificationService>("End");
                return false;
            }
        }

        private static string GetAdministratorsGroupNameBySid()
        {
            LoggerFactory.Info<PrivilegeVerificationService>("Start");
            using (var context = new PrincipalContext(ContextType.Machine))
            {
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, sid.Value);

                var administratorsGroupName = group?.Name ?? string.Empty;
                LoggerFactory.Trace<PrivilegeVerificationService>("administratorsGroupName:" + JsonConvert.SerializeObject(administratorsGroupName));
                LoggerFactory.Info<PrivilegeVerificationService>("End");
                return administratorsGroupName;
            }
        }

        /// <summary>
        /// A member counts as a match when its objectSid or its WinNT name equals the user's SID
        /// string, or when it is a group that holds the user. Enumeration stops at the first match.
        /// </summary>
        private static bool CheckMember(DirectoryEntry group, (string userName, string userSid) currentUser)
        {
            LoggerFactory.Info<PrivilegeVerificationService>("Start");
            // Invoking the ADSI "Members" method yields the member objects; each one is wrapped in
            // its own DirectoryEntry below.
            var members = group.Invoke(membersPropertyName) as System.Collections.IEnumerable;

            var isMember = false;
            foreach (var member in members)
            {
                using (var adsMember = new DirectoryEntry(member))
                {
                    var memberName = adsMember.Name;
                    var memberSidBytes = adsMember.Properties["objectSid"].Value as byte[];
                    // The objectSid bytes are converted to the string SID form so they can be
                    // compared with the user's SID. Members without objectSid get null and can
                    // match only by name or through nesting.
                    var memberSid = memberSidBytes != null ? new SecurityIdentifier(memberSidBytes, 0).Value : null;
                    var isMemberUserName = !string.IsNullOrEmpty(memberSid) && memberSid.Equals(currentUser.userSid, StringComparison.OrdinalIgnoreCase);
                    var isMemberSid = !string.IsNullOrEmpty(memberName) && memberName.Equals(currentUser.userSid, StringComparison.OrdinalIgnoreCase);

                    // Because && binds tighter than ||, the recursion into a member runs only when
                    // neither direct comparison matched and the member's schema class is Group.
                    if (isMemberUserName || isMemberSid || adsMember.SchemaClassName == groupSchemaClassName && CheckMember(adsMember, currentUser))
                    {
                        isMember = true;
                        break;
                    }
                }
            }

            LoggerFactory.Trace<PrivilegeVerificationService>("isMember:" + JsonConvert.SerializeObject(isMember));
            LoggerFactory.Info<PrivilegeVerificationService>("End");
            return isMember;
        }
    }
}
