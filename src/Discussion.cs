/*
 * Loads a panel graph from a text asset and takes the starting situation and solution from the
 * "Start" panel's slots. It copies slot values from the current solution and from a payment panel
 * into fields. The read-only properties then report these values, adding the solution and payment
 * parts together. Initialize must run before the properties hold graph data.
 */
using UnityEngine;

using Spaghetti;

public class Discussion : Spaghetti.SpaghettiMachine 
{
	public TextAsset mSpaghettiGraph;
	
	Panel mCurrentSituation;
	Panel mCurrentSolution;
	
	int miSolutionMoodModifier;
	
	public string mstrTextSolution = string.Empty;
	public string mstrTextPayment = string.Empty;
	
	public int miSolutionPayment;
	public int miPaymentMoodModifier;
	public int miSidePayment;
	public int miDelay;
	
	// Use this for initialization
	public void Initialize () 
	{
		// Load graph
		LoadFromTextAsset(mSpaghettiGraph);
		
		// Find the starting panel
		Panel StartPanel = FindPanelByType("Start");
		CurrentSituation = StartPanel.FindSlot("Start situation").GetConnectedPanel();
		CurrentSolution = StartPanel.FindSlot("Start solution").GetConnectedPanel();
		
	}
	
	public  Panel CurrentSituation
	{
		set
		{
			mCurrentSituation = value;
		}
		get
		{
			return mCurrentSituation;
		}
	}
	
	public Panel CurrentSolution
	{
		set
		{
			mCurrentSolution = value;
			// Each assignment re-reads the solution's slots but leaves the payment fields as they
			// are, so values set by an earlier ApplyPayment still count in the sums.
			miSolutionMoodModifier = mCurrentSolution.FindSlot("Mood modifier").GetDataInt();
			miDelay = mCurrentSolution.FindSlot("Delay").GetDataInt();
			miSolutionPayment = mCurrentSolution.FindSlot("Cost").GetDataInt();
			mstrTextSolution = mCurrentSolution.FindSlot("Text").GetDataString();
			
		}
		get
		{
			return mCurrentSolution;
		}
	}

	public void ApplyPayment(Panel paymentPanel)
	{
		miSidePayment = paymentPanel.FindSlot("Cost").GetDataInt();
		miPaymentMoodModifier = paymentPanel.FindSlot("Mood modifier").GetDataInt();
		mstrTextPayment = paymentPanel.FindSlot("Text").GetDataString();
	}
	
	public int MoodModifier
	{
		get
		{
			// For example, a solution modifier of 3 and a payment modifier of -1 give 2.
			return miSolutionMoodModifier + miPaymentMoodModifier;
		}
	}
	public int TotalPayment
	{
		get
		{
			// For example, a solution cost of 10 and a side payment of 5 give 15.
			return miSolutionPayment + miSidePayment;
		}
	}
	public int SolutionPayment
	{
		get
		{
			return miSolutionPayment;
		}
	}
	public int SidePayment
	{
		get
		{
			return miSidePayment;
		}
	}
	
	public int Delay
	{
		get
		{
			return miDelay;
		}
	}
}
