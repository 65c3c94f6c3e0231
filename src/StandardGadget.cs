/// <summary>
/// Uses the base gadget's behaviour unchanged; Setup has nothing to prepare.
/// </summary>
public class StandardGadget : BaseGadget
{
	public override void Setup()
	{
	}
}
