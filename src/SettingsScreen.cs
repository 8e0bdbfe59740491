/*
 * Toggles a pause panel with Escape, broadcasts the pause state through a static event, and shows
 * the current relay join code while the panel is open. The main menu button closes the panel,
 * signals unpause and disconnects.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private TMP_Text joinLabel;
    [SerializeField] private RelayManager relayManager; // drag the same RelayManagerObject here

    public static event Action<bool> OnPauseToggled;

    private void Awake()
    {
        mainMenuButton.onClick.AddListener(ReturnToMainMenu);
        // Updates the label whenever a host publishes a new join code.
        relayManager.OnJoinCodeReady += code => joinLabel.text = $"Join Code: {code}";
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Toggle();
    }

    private void Toggle()
    {
        bool show = !settingsPanel.activeSelf;
        settingsPanel.SetActive(show);
        OnPauseToggled?.Invoke(show);

        // The label is refreshed only when the panel opens.
        if (show)
            joinLabel.text = string.IsNullOrEmpty(relayManager.JoinCode)
                ? "(not hosting)"
                : $"Join Code: {relayManager.JoinCode}";
    }

    private void ReturnToMainMenu()
    {
        settingsPanel.SetActive(false);
        // Sent here directly because closing the panel this way skips Toggle, which would
        // otherwise send it.
        OnPauseToggled?.Invoke(false);
        relayManager.Disconnect();
    }
}
