/*
 * Extends the donation window with an energy bar for one halo. InitHaloInfo places a pin for each
 * entry of the halo's energy list and shows current energy against the last entry. It fills both
 * bars to the current share. After that, each slider change tweens the second bar to the share
 * that energy plus the slider amount would reach.
 */
using UnityEngine;

public class ChargeEnergyWin : DonateWin
{
    public UISprite process_bar;
    public UISprite target_process_bar;
    public UILabel lbl_energy_detail;
    public ProcessBarPin tempPin;
    private ListContainer<ProcessBarPin> pinContainer;

    private int _maxEnergy;
    private int _curEnergy;

    protected override void Awake()
    {
        base.Awake();
        // The container clones tempPin on demand, so it must exist before InitHaloInfo resets and
        // refills it.
        pinContainer = new ListContainer<ProcessBarPin>(tempPin);
    }

    public void InitHaloInfo(HaloEffectData haloData, int curEnergy)
    {
        pinContainer.Reset();

        int count = haloData.energyList.Count;

        int id_max = (int)haloData.energyList[haloData.energyList.Count - 1];
        int width = process_bar.width;
        _maxEnergy = id_max;
        _curEnergy = curEnergy;

        // add pins
        Vector3 position = new Vector3(0, 0, 0);
        for (int i = 0; i < count; i++)
        {

            int evo = (int)haloData.energyList[i];
            float perc = (float)evo / (float)id_max;
            // Pin x is proportional to its threshold over the last entry. For example, thresholds
            // 100, 300, 600 on a 300-pixel bar place pins at 50, 150 and 300.
            position.x = width * perc;
            ProcessBarPin pin = pinContainer.GetObject();
            pinContainer.MoveNext();
            pin.gameObject.SetActive(true);
            pin.Initial(evo, int.MaxValue, i + 1, null);
            pin.transform.localPosition = position;
        }

        // Pins left over from an earlier, longer list are moved away instead of being kept at old
        // positions.
        pinContainer.UnifyRest(MyUtils.MoveAway);

        lbl_energy_detail.text = string.Format("{0}/{1}", curEnergy, id_max);

        process_bar.fillAmount = (float)_curEnergy / (float)_maxEnergy;
        target_process_bar.fillAmount = process_bar.fillAmount;

        // Runs once here so the target bar matches the slider's starting value.
        OnSliderChanged();
    }


    

    protected override void OnSliderChanged()
    {
        base.OnSliderChanged();

        // value is the base window's slider amount. For example, 200 energy plus 100 against a
        // maximum of 600 tweens to 0.5 over 0.3 seconds.
        float fill = (float)(_curEnergy + value) / (float)_maxEnergy;
        TweenFill.Begin(target_process_bar.gameObject, 0.3f, fill);
    }

}
