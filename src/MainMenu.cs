/*
 * Ties the main menu's host, local and join buttons to RelayManager. RelayManager's events then
 * drive the panel: it hides on connect and shows again on disconnect, and failure messages go to
 * the status label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private Button hostButton;
    [SerializeField] private Button localButton;
    [SerializeField] private Button joinButton;
    [SerializeField] private TMP_InputField joinCodeInput;
    [SerializeField] private TMP_Text statusLabel;
    [SerializeField] private RelayManager relayManager; // the same RelayManagerObject as SettingsScreen's

    private void Awake()
    {
        // The tasks are not awaited: RelayManager reports through its events, never by throwing.
        hostButton.onClick.AddListener(() => _ = relayManager.StartHostAsync());
        localButton.onClick.AddListener(relayManager.StartLocalHost);
        // The join code is read when the button is clicked, so text typed after Awake counts.
        joinButton.onClick.AddListener(() => _ = relayManager.StartClientAsync(joinCodeInput.text));

        relayManager.OnConnected += () => menuPanel.SetActive(false);
        relayManager.OnFailed += message => statusLabel.text = message;
        relayManager.OnDisconnected += () => menuPanel.SetActive(true);
    }
}
