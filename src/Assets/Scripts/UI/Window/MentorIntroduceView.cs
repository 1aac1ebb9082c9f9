/// <summary>
/// Has nothing to refresh; Refresh is an empty override.
/// </summary>
public class MentorIntroduceView : TabSubviewBase {
	public override void Refresh() {
		
	}
}
