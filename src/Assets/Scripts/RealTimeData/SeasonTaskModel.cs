/*
 * Holds a player's season task progress parsed from server data: tasks, experience split into
 * level and remainder, draw count, pass state and two 30-entry reward flag arrays. Parse replaces
 * all of it from one dictionary. It raises onExpChanged or onDrawNumChanged only when those values
 * differ from the previous parse, so subscribers see only changes made after they attach. The
 * reward checks read the flag arrays, which exist only after Parse has run.
 */
using System;
using System.Collections.Generic;

public class SeasonTaskModel
{
    public event Action onDrawNumChanged;
    public event Action onExpChanged;

    private int _totalExp;
    private int _curExp;
    private int _costExp;
    private int _curLevel;
    private int _drawNum;
    private bool _hasPass;
    private bool[] _bonusFlags;
    private bool[] _exBonusFlags;

    public List<TaskData> tasks = new List<TaskData>();

    public int curExp { get { return this._curExp; } }
    public int costExp { get { return this._costExp; } }
    public int curLevel { get { return this._curLevel; } }
    public int drawNum { get { return this._drawNum; } }
    public bool hasPass { get { return this._hasPass; } }
    public int totalExp { get { return this._totalExp; } }

    /// <summary>
    /// Levels are 1-based, and any level outside 1 to the array length counts as already rewarded,
    /// so level 0 or 31 returns true.
    /// </summary>
    public bool IsBonusRewarded(int levelID)
    {
        if (levelID > this._bonusFlags.Length || levelID <= 0)
        {
            return true;
        }
        int idx = levelID - 1;
        return this._bonusFlags[idx];
    }

    public bool IsExBonusRewarded(int levelID)
    {
        if (levelID > this._exBonusFlags.Length || levelID <= 0)
        {
            return true;
        }
        int idx = levelID - 1;
        return this._exBonusFlags[idx];
    }

    /// <summary>
    /// Needs the keys tasks, exp, draw, pass, bonus and bonus_ex, because the Dictionary indexer
    /// throws if one is missing. The task list is replaced, not merged.
    /// </summary>
    public void Parse(object dataSrc)
    {
        if (dataSrc == null)
        {
            return;
        }
        Dictionary<string, object> data = DataParser.ToObject<Dictionary<string, object>>(dataSrc);
        this.tasks = DataParser.ToObject<List<TaskData>>(data["tasks"]);
        int tmpTotalExp = this._totalExp;
        this._totalExp = Convert.ToInt32(data["exp"]);
        this._costExp = Singleton<SeasonTaskConfig>.Instance.GetProperty<int>("exp_per_level");
        // Level and leftover come from exp_per_level: a total of 1250 at 500 per level gives level
        // 2 with 250 toward the next.
        this._curExp = this._totalExp % this._costExp;
        this._curLevel = this._totalExp / this._costExp;
        if ((tmpTotalExp != this._totalExp) && (this.onExpChanged != null))
        {
            this.onExpChanged();
        }

        int tmpDrawNum = this._drawNum;
        this._drawNum = Convert.ToInt32(data["draw"]);
        if ((tmpDrawNum != this._drawNum) && (this.onDrawNumChanged != null))
        {
            this.onDrawNumChanged();
        }

        this._hasPass = Convert.ToInt32(data["pass"]) > 0;
        // Each flag is one character of the bonus string, with '1' meaning true, so the string
        // needs at least 30 characters.
        this._bonusFlags = new bool[30];
        for (int j = 0; j < this._bonusFlags.Length; j++)
        {
            this._bonusFlags[j] = (data["bonus"].ToString())[j] == '1';
        }
        this._exBonusFlags = new bool[30];
        for (int j = 0; j < this._exBonusFlags.Length; j++)
        {
            this._exBonusFlags[j] = (data["bonus_ex"].ToString())[j] == '1';
        }

    }

    public class TaskData
    {
        public int id;
        public int difficulty;
        public int value;
        public int state;

        /// <summary>
        /// isFinish holds for any non-zero state, canReward only for 1 and isRewarded only for -1;
        /// any other non-zero value counts as finished but neither of the other two.
        /// </summary>
        public bool isFinish { get { return this.state != 0; } }
        public bool canReward { get { return this.state == 1; } }
        public bool isRewarded { get { return this.state == -1; } }
    }
}
