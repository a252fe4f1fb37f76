using System;
using UnityEngine;
using UnityEngine.UI;

// The map's page dots, laid out in the scene: one taken per map item, the unused ones removed; a dot's click selects its item.
public class DotMenuUI : MonoBehaviour
{
    public Button[] Dots;
    public Color SelectedColor = Color.white;
    public Color NormalColor = new Color(1f, 1f, 1f, 0.4f);

    private int _count;

    public void AddButton(Action<int> onSelected)
    {
        int index = _count++;
        Dots[index].onClick.AddListener(() =>
        {
            SetSelectedIndex(index);
            onSelected(index);
        });
    }

    public void RemoveUnneededDots()
    {
        for (int i = _count; i < Dots.Length; i++)
        {
            Destroy(Dots[i].gameObject);
        }
    }

    public void SetSelectedIndex(int index)
    {
        for (int i = 0; i < _count; i++)
        {
            Dots[i].image.color = i == index ? SelectedColor : NormalColor;
        }
    }
}
