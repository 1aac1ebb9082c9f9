/*
 * One blacklist row showing a name and ID. Its delete button asks the server to remove that ID.
 */
using UnityEngine;

public class BlackListItem : MonoBehaviour {

    private int id;
    public UIButton delBtn;
    public UILabel nameLab;
    public UILabel idLab;

	void Awake () {
        // The delete handler is added only if the button has no click handlers yet, so existing
        // handlers are kept and the handler is not added twice.
        if (delBtn.onClick.Count == 0) {
            delBtn.onClick.Add(new EventDelegate(OnClickDelete));
        }
	}

    void Start () {
	
	}
	
	void Update () {
	
	}

    public void Init(string name, int id) {
        this.id = id;
        nameLab.text = name;
        idLab.text = id.ToString();
    }

    private void OnClickDelete() {
        // No callback is passed, so this row does not change or remove itself here.
        WebSocketClient.instance.BlacklistDelete(id, null);
    }
}
