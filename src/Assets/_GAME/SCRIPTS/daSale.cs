/// <summary>
/// Sale data whose constructor records the current server time; remaining time for a package is its
/// time_remaining minus the server time elapsed since then.
/// </summary>
public class daSalePackage
{
	public int id;
	public string name;
	public int time_remaining;
}

public class daSale
{
	public daSalePackage[] packages = null;

	int initialTime;
	
	
	public daSale()
    {
    	SetTime();

    }
    
    public void SetTime()
	{
		initialTime = DataManager.getServerTime();
	}
    
    public int packCount
    {
    	get{
    		if(packages != null)
    		{
    			// Counts one extra slot while the early bird offer is not over, plus each package
    			// with positive time_remaining; e.g. early bird active and packages at 30 and 0
    			// give 2.
    			int ret = EarlyBird.earlybirdOver ? 0 : 1;
    			foreach(daSalePackage pack in packages)
    			{
    				ret += pack.time_remaining > 0 ? 1 : 0;
    			}
    			return ret;
    		}
    		
    		return 0;
    			
    	}
    }
    
    public bool saleAvailable
    {
    	get
    	{
    		return (packages != null && packages.Length > 0);
    	}
    }
    
    public int getPackageRemainingTime(int packageID)
	{
		// packageID is used as an array index, not compared with a package's id field.
		return packages[packageID].time_remaining - (DataManager.getServerTime() - initialTime); 
	}
}
