/*
 * A Deployment subclass adding an account number, a FeatureSelection value, an integer Features
 * and a paid flag.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class LocalDeployment : Deployment
    {

        public int AccountNumber { get; set; }
        
        public FeatureSelection FeatureSelection { get; private set; }

        public int Features { get; private set; }

        public bool Paid { get; set; }

    }

}
