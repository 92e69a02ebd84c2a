/*
 * Holds an integer balance that Pay and Add change, raising OnBalanceChange with the old and new
 * values when it actually changes. A separate hidden amount is subtracted in lockedBalance for
 * display. Only the balance is serialized. The event is created on first use, so a deserialized
 * wallet still gets one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public enum WalletType
{
    PlayTickets,
    Coins
}

public enum ContentSubscriptionState
{
    None,
    ClientVerified,
    ServerVerified,
    Unsubscribed
}

[Serializable]
public class Wallet
{
    public class BalanceChangeEvent : UnityEvent<int, int> { }

    [SerializeField] private int theBalance;
    private int theHiddenAmount; // what is still flying in: shown, not kept

    [NonSerialized] private BalanceChangeEvent theOnBalanceChange;

    public Wallet() : this(0)
    {
    }

    public Wallet(int aBalance)
    {
        theBalance = aBalance;
        theHiddenAmount = 0;
    }

    // (old balance, new balance)
    public BalanceChangeEvent OnBalanceChange
    {
        get
        {
            if (theOnBalanceChange == null)
                theOnBalanceChange = new BalanceChangeEvent();
            return theOnBalanceChange;
        }
    }

    public int balance { get { return theBalance; } }

    // What the counters show: the balance less the amount still hidden (flying in)
    public int lockedBalance { get { return theBalance - theHiddenAmount; } }

    public bool Pay(int amount)
    {
        // Fails without any change when the amount exceeds the balance. A negative amount passes
        // and raises the balance.
        if (theBalance < amount)
            return false;

        SetBalance(theBalance - amount);
        return true;
    }

    public void Add(int amount)
    {
        SetBalance(theBalance + amount);
    }

    public void Hide(int amount)
    {
        // Hidden amounts add up. Hiding 50 of a 200 balance makes lockedBalance show 150 until
        // Unhide(50).
        theHiddenAmount += amount;
    }

    public void Unhide(int amount)
    {
        // Floored at 0, so unhiding more than is hidden leaves 0.
        theHiddenAmount = Mathf.Max(0, theHiddenAmount - amount);
    }

    private void SetBalance(int aBalance)
    {
        int old = theBalance;
        theBalance = aBalance;
        // Adding or paying 0 raises no event.
        if (old != aBalance)
            OnBalanceChange.Invoke(old, aBalance);
    }
}
