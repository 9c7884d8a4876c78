/*
 * Two kinds of lease: Floating, valued 0 and the default, and Borrow, valued 1.
 */
namespace Unity.Licensing.Server.Shared
{
  public enum LeaseType
  {
    Floating,
    Borrow
  }
}
