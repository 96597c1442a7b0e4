/*
 * Supplies a UI Automation peer for a UserControl that reports its control type as Text.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace TORVALIX.Windows.Automation.Peers
{
  public class AccessibleUserControlAutomationPeer : UserControlAutomationPeer
  {
    // Constructors..............................................................

    public AccessibleUserControlAutomationPeer(UserControl owner)
      : base(owner)
    {
    }

    // Methods...................................................................

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      // This single override is the only behavior that differs from the base peer.
      return AutomationControlType.Text;
    }
  }
}
