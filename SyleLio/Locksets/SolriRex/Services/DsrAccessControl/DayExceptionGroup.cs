namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DayExceptionGroup : Entity {
        
        private string[] dayExceptionIdsField;
        
        [System.Xml.Serialization.XmlElementAttribute("dayExceptionIds", Order=0)]
        public string[] dayExceptionIds {
            get {
                return this.dayExceptionIdsField;
            }
            set {
                this.dayExceptionIdsField = value;
            }
        }
    }
}
