using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mirrors the player's health on a UI slider: Start sets range and value to maxHealth, then each
/// frame copies the current health.
/// </summary>
public class HealthBar : MonoBehaviour
{
    public PlayerController player;
    public Slider slider;

    void Start()
    {
        SetMaxHealth();
    }

    void Update()
    {
        SetHealth(player.health);
    }

    public void SetMaxHealth()
    {
        slider.maxValue = player.maxHealth;
        slider.value = player.maxHealth;
    }

    public void SetHealth(int health)
    {
        slider.value = health;
    }
}
