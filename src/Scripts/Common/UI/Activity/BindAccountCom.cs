/*
 * On entry, the account-binding activity cell is shown and initialised as TopAccount only when the
 * build lacks third-party sign-on and the account is not bound. Otherwise it is hidden.
 */
using UnityEngine;

public class BindAccountCom : CustomUIComBase {

    public ActivityCell bind_account_cell;

    public override void OnEnter () {
        if (!BuildSettings.instance.IsThirdPartySignOn && !AccountData.IsBinded)
        {
            bind_account_cell.gameObject.SetActive(true);
            bind_account_cell.Initial(ActivityCell.TopButtonType.TopAccount);
        }
        else
        {
            bind_account_cell.gameObject.SetActive(false);
        }
    }
}
