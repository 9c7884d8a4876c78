namespace Unity.Licensing.Server.Shared.Storage.Audit
{
    /// <summary>
    /// Values are implicit, starting at 0, and may be stored as numbers. Add new ones only at the
    /// end.
    /// </summary>
    public enum AuditActionTypes
    {
        /*
         *  Floating license actions
         */

        /// <summary>
        /// When a floating license slot was acquired and is present on the system
        /// </summary>
        FloatingLeaseAcquired,

        /// <summary>
        /// When a floating license slot is renewed so not to be not available to other users
        /// </summary>
        FloatingLeaseRenewed,

        /// <summary>
        /// When a floating license slot was revoked and is not on the system anymore
        /// </summary>
        FloatingLeaseRevoked,

        /// <summary>
        /// When a floating license slot was acquired and is present on the system, but was transformed into a borrow
        /// </summary>
        FloatingLeaseConverted,

        /// <summary>
        /// When a borrow license slot was acquired and is present on the system
        /// </summary>
        BorrowLeaseAcquired,

        /// <summary>
        /// When a borrow license slot is renewed so not to be not available to other users
        /// </summary>
        BorrowLeaseRenewed,

        /// <summary>
        /// When a borrow license slot was revoked and is not on the system anymore
        /// </summary>
        BorrowLeaseRevoked
    }
}
