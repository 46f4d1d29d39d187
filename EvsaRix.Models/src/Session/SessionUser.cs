/*
 * Session record for the signed-in user, stored through the ISession local-database base. It
 * combines profile, consent, subscription and token fields and has no logic of its own.
 */
using EvsaRix.Models.Base;
using EvsaRix.Models.SongLibrary;
using System;
using System.Collections.Generic;

namespace EvsaRix.Models.Session
{
    public class SessionUser : ISession
    {

        /// <summary>
        /// DOB and UserAge are stored separately; nothing here recalculates UserAge from DOB, and
        /// an unset DOB is DateTime.MinValue.
        /// </summary>
        public DateTime DOB { get; set; }

        /// <summary>
        /// Null when no end date is set.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public int UserAge { get; set; }

        public string Email { get; set; }

        public string ParentEmail { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Nullable, so an unknown confirmation state stays null rather than false.
        /// </summary>
        public bool? EmailConfirmed { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool AccountDelete { get; set; }

        public bool ReceiveNewsletter { get; set; }

        public bool TermsAccepted { get; set; }

        public bool rerecordpopupDisplay { get; set; }

        public bool xmlAgreed {get; set;}
        
        public List<string> Permissions { get; set; }

        public string FCMToken { get; set; }

        public bool GetStarted { get; set; }

        public bool Adult { get; set; }

        public string DisplayName { get; set; }

        public string Access_Token { get; set; }



        public bool IsSubscribed { get; set; }

        public bool IsDirectorSubscribed { get; set; }

        public bool HasPreviousSubscription { get; set; }

        public bool ParentPermissionEmailSent { get; set; }

        public string KidUserId { get; set; }

        /// <summary>
        /// A second string alongside KidUserId; the class does not link the two values.
        /// </summary>
        public string KidUserIdForLocalDB { get; set; }

        public bool IsMigrated { get; set; }

        public bool IsSpecial { get; set; }

        public string SubscriptionID  { get; set; }

        public string PraisechartsOauthToken { get; set; }

    }

}
