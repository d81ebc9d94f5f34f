[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ISLMComSecurityService")]
public interface ISLMComSecurityService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISLMComSecurityService/GetState", ReplyAction="http://tempuri.org/ISLMComSecurityService/GetStateResponse")]
    string GetState();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISLMComSecurityService/CheckCommuteRole", ReplyAction="http://tempuri.org/ISLMComSecurityService/CheckCommuteRoleResponse")]
    bool CheckCommuteRole();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISLMComSecurityService/GetTokenDayByDomainUser", ReplyAction="http://tempuri.org/ISLMComSecurityService/GetTokenDayByDomainUserResponse")]
    void GetTokenDayByDomainUser(string domain, string user, ref bool dayEnforced, ref int maxDays, ref bool tokenEnforced, ref int maxTokens);
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public partial class SLMComSecurityServiceClient : System.ServiceModel.ClientBase<ISLMComSecurityService>, ISLMComSecurityService
{
    
    public SLMComSecurityServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }
    
    public string GetState()
    {
        return base.Channel.GetState();
    }
    
    public bool CheckCommuteRole()
    {
        return base.Channel.CheckCommuteRole();
    }
    
    public void GetTokenDayByDomainUser(string domain, string user, ref bool dayEnforced, ref int maxDays, ref bool tokenEnforced, ref int maxTokens)
    {
        base.Channel.GetTokenDayByDomainUser(domain, user, ref dayEnforced, ref maxDays, ref tokenEnforced, ref maxTokens);
    }
}
