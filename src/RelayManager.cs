/*
 * Sets up hosting and joining, either through the relay service or as a local loopback host, and
 * reports results through events. Start initializes the services and signs in anonymously, and the
 * relay methods proceed only after that succeeds. Hosting creates an allocation, gets a join code,
 * points the transport at the relay over DTLS and starts the host. Joining does the same from a
 * join code and starts a client. Exceptions are turned into OnFailed messages rather than passed
 * to the caller.
 */
using System;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

public class RelayManager : MonoBehaviour
{
    public string JoinCode { get; private set; }
    
    /// <summary>
    /// Set only after service start-up and sign-in complete; until then both relay methods report
    /// failure and return.
    /// </summary>
    private bool _ready = false;
    
    public event Action<string> OnJoinCodeReady;
    
    /// <summary>
    /// Because this is async void, no caller can observe its exceptions, so they are caught and
    /// reported here.
    /// </summary>
    private async void Start()
    {
        try
        {
            await UnityServices.InitializeAsync();

            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }

            _ready = true;
        }
        catch (Exception e)
        {
            OnFailed?.Invoke("UGS init failed: " + e.Message);
        }
    }
    
    public event Action OnConnected;
    public event Action<string> OnFailed;
    public event Action OnDisconnected;
    
    public async Task StartHostAsync()
    {
        if (!_ready) { OnFailed?.Invoke("UGS not ready, try again."); return; }

        try
        {
            // The argument is the number of connections the allocation allows besides the host.
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(7);
            string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            transport.SetRelayServerData(AllocationUtils.ToRelayServerData(allocation, "dtls"));

            if (!NetworkManager.Singleton.StartHost()) { OnFailed?.Invoke("Host failed."); return; }

            // The join code is stored and announced only after the host has actually started.
            JoinCode = joinCode;
            OnJoinCodeReady?.Invoke(joinCode);
            OnConnected?.Invoke();
        }
        catch (Exception e)
        {
            OnFailed?.Invoke("Host failed: " + e.Message);
        }
    }

    public void StartLocalHost()
    {
        try
        {
            UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            transport.SetConnectionData("127.0.0.1", 7777);

            if (!NetworkManager.Singleton.StartHost()) { OnFailed?.Invoke("Local host failed."); return; }
            // Local hosting uses no relay, so there is no join code to show.
            JoinCode = null;
            OnConnected?.Invoke();
        }
        catch (Exception e)
        {
            OnFailed?.Invoke("Local host failed: " + e.Message);
        }
    }

    public void Disconnect()
    {
        // Shuts down only when networking is running, but the code is cleared and OnDisconnected
        // fires either way.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            NetworkManager.Singleton.Shutdown();
        JoinCode = null;
        OnDisconnected?.Invoke();
    }

    public async Task StartClientAsync(string joinCode)
    {
        if (!_ready) { OnFailed?.Invoke("UGS not ready, try again."); return; }

        try
        {
            JoinAllocation joinAllocation = await RelayService.Instance.JoinAllocationAsync(joinCode);

            UnityTransport transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            transport.SetRelayServerData(AllocationUtils.ToRelayServerData(joinAllocation, "dtls"));

            NetworkManager.Singleton.StartClient();
            OnConnected?.Invoke();
        }
        catch (Exception e)
        {
            OnFailed?.Invoke("Join failed: " + e.Message);
        }
    }
}
