// Stand-in for Stick Fight: The Game's weapon menu and spawn bag (Assembly-CSharp); written here from
// what PoisonGuns patches, not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class WeaponSelectionHandler : MonoBehaviour
{
    public class SingleWeaponUI
    {
        public string WeaponName;
        public string Category;
        public Weapon Weapon;
        public bool Active = true;
    }

    private List<SingleWeaponUI> m_Weapons = new List<SingleWeaponUI>();
    private List<byte> m_WeaponRaritiesArray = new List<byte>();

    // A label per category and a gun button per weapon of the character prefab, then the spawn bag.
    private void Start()
    {
        foreach (Transform child in LevelEditor.ResourcesManager.Instance.CharacterObject.transform.Find("Weapons"))
        {
            var weapon = child.GetComponent<Weapon>();
            var weaponName = child.name.Substring(child.name.IndexOf(' ') + 1).ToUpperInvariant();
            if (!m_Weapons.Exists(w => w.Category == weapon.category)) Label("Category", weapon.category);
            m_Weapons.Add(new SingleWeaponUI { WeaponName = weaponName, Category = weapon.category, Weapon = weapon });
            Label("Gun", string.Empty).gameObject.AddComponent<GunButtonUI>().Init(this, weaponName);
        }
        GenerateWeaponRarityArray();
    }

    private TextMeshProUGUI Label(string kind, string text)
    {
        var label = new GameObject(kind + " " + text);
        label.transform.SetParent(transform, false);
        var tmp = label.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleWeaponActive(string weaponName)
    {
        foreach (var weapon in m_Weapons)
            if (weapon.WeaponName == weaponName) weapon.Active = !weapon.Active;
        GenerateWeaponRarityArray();
    }

    // All of the category off when it is all on, else all of it on.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleCategoryActive(string categoryName)
    {
        var entries = m_Weapons.FindAll(w => w.Category == categoryName);
        var on = !entries.TrueForAll(w => w.Active);
        foreach (var weapon in entries) weapon.Active = on;
        GenerateWeaponRarityArray();
    }

    // Each active weapon's index (the number its name starts with), Rarity times.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GenerateWeaponRarityArray()
    {
        m_WeaponRaritiesArray.Clear();
        foreach (var weapon in m_Weapons)
            if (weapon.Active)
                for (int i = 0; i < weapon.Weapon.Rarity; i++) m_WeaponRaritiesArray.Add(byte.Parse(weapon.Weapon.name.Split(' ')[0]));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte GetRandomWeaponIndex() => m_WeaponRaritiesArray[Random.Range(0, m_WeaponRaritiesArray.Count)];
}

public class GunButtonUI : MonoBehaviour
{
    private WeaponSelectionHandler m_Handler;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init(WeaponSelectionHandler handler, string weaponName)
    {
        m_Handler = handler;
        GetComponentInChildren<TextMeshProUGUI>().text = weaponName;
    }

    // A click toggles the weapon the button's label names.
    public void Click() => m_Handler.ToggleWeaponActive(GetComponentInChildren<TextMeshProUGUI>().text);
}
