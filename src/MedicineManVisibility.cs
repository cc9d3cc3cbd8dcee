using UnityEngine;

/// <summary>
/// The medicine man standing at the medicine wagon, hidden where the wagon is shown without him.
/// </summary>
public class MedicineManVisibility : MonoBehaviour
{
	public GameObject medicineMan;

	public void SetMedicineManVisibile(bool visible)
	{
		if (medicineMan != null)
		{
			medicineMan.SetActive(visible);
		}
	}
}
