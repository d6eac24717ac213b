// Stand-in for the Energy Bar Toolkit, a Unity asset that no registry serves: a small working
// replacement written from its callers, keeping the bar's values and colour.
using UnityEngine;

public class EnergyBar : MonoBehaviour {
	public int valueMax;
	public int valueCurrent;

	public void SetValueMax(int value) { valueMax = value; }
	public void SetValueCurrent(int value) { valueCurrent = value; }
}

namespace EnergyBarToolkit {
	public class FilledRenderer3D : MonoBehaviour {
		public Color textureBarColor;
	}
}
