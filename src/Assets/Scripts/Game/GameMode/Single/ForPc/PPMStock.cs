/*
 * Keeps the last recorded PPM value in PlayerPrefs, falling back to 220 when none is stored. It
 * also runs a queue of timed frames: Update counts down only the first frame, and when that
 * frame's timer runs out it removes the frame and returns its ppm; otherwise it returns -1.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ppm stock.
/// 动态矿计时器，规则应该在ai控制器里
/// </summary>
public class PPMStock {
	private const string PPM_RECORD_KEY = "PPM_RECORD_KEY";

	struct PPMFrame {
		public float ppm;
		public float timer;
	}

	// 最近一次的PPM记录
	public float lastPPM { get; private set; }
	// 进度
	private List<PPMFrame> process = new List<PPMFrame>();

	public void Init() {
		lastPPM = PlayerPrefs.GetFloat(PPM_RECORD_KEY, 220f);
	}

	public void RecordPPM(float ppm) {
		lastPPM = ppm;
		PlayerPrefs.SetFloat(PPM_RECORD_KEY, lastPPM);
	}

	public void ClearProcess() {
		process.Clear();
	}

	// 减量，减法增加时间
	public void AddFrame(float ppm, float additionTime) {
		PPMFrame frame;
		frame.ppm = ppm;
		frame.timer = additionTime;
		process.Add(frame);
	}

	// 返回非负值代表当前帧采用的PPM
	public float Update(float deltaTime) {
		if (process.Count == 0) {
			return -1;
		}

		float ppm = -1;
		PPMFrame frame = process[0];
		// PPMFrame is a struct, so the reduced timer must be written back. Overshoot is not
		// carried into the next frame: frames of 1s and 2s with a single 1.5s step return the
		// first ppm, and the second frame still waits its full 2s.
		frame.timer -= deltaTime;
		if (frame.timer > 0) {
			process[0] = frame;
		} else {
			process.RemoveAt(0);
			ppm = frame.ppm;
		}
		return ppm;
	}
}
