/*
 * Sets the fill of the gas gauge image, taken from the second child, using a ratio that
 * GameManager computes.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    private Image gasTank;
    private void Awake()
    {
        if (transform.childCount != 0)
            gasTank = transform.GetChild(1).GetComponent<Image>();
    }

    public void SetFill(float fillAmount)
    {
        gasTank.fillAmount = fillAmount;
    }
}
