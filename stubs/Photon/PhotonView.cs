// Stand-in for PUN classic's PhotonView, PhotonTargets and PunRPC: called members only. An RPC reaches this client,
// the only one on its server: All at once, AllViaServer through the server (on a later frame, in order); Others and
// OthersBuffered reach nobody. RPCFromOtherClient is the stand-in's own API, for the tests alone.
using System;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, OthersBuffered, AllViaServer }

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute {
}

public class PhotonView : MonoBehaviour {
	// The client that instantiated the object: this one, unless a test brought it in as another client's.
	public PhotonPlayer owner { get; } = PhotonNetwork.instantiatingOwner ?? PhotonNetwork.player;
	public bool isMine { get { return owner == PhotonNetwork.player; } }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		if (target == PhotonTargets.All) Call(methodName, parameters);
		else if (target == PhotonTargets.AllViaServer) RPCFromOtherClient(methodName, parameters);
	}

	// What another client sends on this view to this one: it arrives through the server.
	public void RPCFromOtherClient(string methodName, params object[] parameters) {
		PhotonNetwork.Later(() => { if (this) Call(methodName, parameters); });
	}

	void Call(string methodName, object[] parameters) {
		foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
			MethodInfo method = mb.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null || !method.IsDefined(typeof(PunRPC))) continue;
			try {
				method.Invoke(mb, parameters);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			return;
		}
		Debug.LogError("PhotonView of " + name + ": no method " + methodName + " marked with the [PunRPC] attribute");
	}
}
