/*
 * One row of the formation list, showing a slot's name and offering rename, export and import for
 * the slot index set by Initial. Rename opens a purchase window with the slot index and current
 * name, and the rename and import actions redraw the row from PlayerData when they finish. A
 * successful export posts FORMATION_EXPORT, which FormationPan handles by hiding itself.
 */
using UnityEngine;

public class FormationCell : MonoBehaviour
{
    public UILabel lbl_name;
    public UIButton btn_export;
    public UIButton btn_import;

    int index;

    void Awake()
    {
        // The name label is made clickable so that it opens the rename flow.
        UIEventListener uel = UIEventListener.Get(lbl_name.gameObject);
        uel.onClick = OnClickChangeName;

        btn_export.onClick.Clear();
        btn_import.onClick.Clear();
        btn_export.onClick.Add(new EventDelegate(OnClickExport));
        btn_import.onClick.Add(new EventDelegate(OnClickImport));
    }

    public void Initial(int index, Formation formation)
    {
        this.index = index;
        // An unnamed slot falls back to the localized plan text plus a 1-based number: index 0
        // shows "... 1".
        lbl_name.text = string.IsNullOrEmpty(formation.name) ? string.Format("{0} {1}", Localization.Get("formation-plan-txt"), index + 1) : formation.name;
        // Export is disabled while the formation is empty.
        btn_export.isEnabled = !formation.isEmpty;
    }

    void OnClickChangeName(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        object[] data = new object[2];
        data[0] = index;
        data[1] = lbl_name.text;
        PurchaseWin.Init2(100013, Localization.Get("change-formation-name"), "(c)", 0, data, delegate
        {
            Initial(index, PlayerData.Instance.formation[index]);
        });
    }

    void OnClickExport()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Alert.Init(Localization.Format("hint-export-formation", lbl_name.text), () =>
        {
            // After confirmation, the export button asks the server to load slot index; the
            // notification is sent only on success.
            WebSocketClient.instance.LoadFormation(index, (bool s) =>
            {
                if (s)
                {
                    NotificationCenter.Instance.Notify(NotificationID.FORMATION_EXPORT);
                }
                return s;
            });
        });
    }

    void OnClickImport()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Alert.Init(Localization.Format("hint-save-formation", lbl_name.text), () =>
        {
            // The import button saves into slot index and redraws the row only on success.
            WebSocketClient.instance.SaveFormation(index, (bool s) =>
            {
                if (s)
                {
                    Initial(index, PlayerData.Instance.formation[index]);
                }
                return s;
            });
        });
    }
}
