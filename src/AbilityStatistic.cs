/*
 * Holds the three labels of one statistic row and fills them in one call with a title, a current
 * value and a gain value, all passed as ready-made strings.
 */
using System;
using WestModel;
using WestModel.Battle;
using WestModel.Definitions;
using UnityEngine;
using Random = UnityEngine.Random;


public class AbilityStatistic : MonoBehaviour {
	public UILabel title;
	public UILabel value;
	public UILabel gainValue;

	public void SetStatistics(string title, string value, string gainValue) {
		this.title.text = title;
		this.value.text = value;
		this.gainValue.text = gainValue;
	}

}
