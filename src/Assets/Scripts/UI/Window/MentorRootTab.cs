/// <summary>
/// Tab page whose Refresh runs the owning MentorRootWin's entry logic again.
/// </summary>
public class MentorRootTab : TabSubviewBase
{
	public MentorRootWin selfWin;

	public override void Refresh() {
		selfWin.Refresh();
	}
}
