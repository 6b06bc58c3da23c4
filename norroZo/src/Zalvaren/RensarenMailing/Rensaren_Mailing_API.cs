namespace Zalvaren.RensarenMailing
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial class DatagridResultBase
    {
        
        [Newtonsoft.Json.JsonPropertyAttribute("debugSQL", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DebugSQL { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("code", Required=Newtonsoft.Json.Required.Always)]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Code { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("previousPage", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreviousPage { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextPage", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextPage { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial class DataSetOfPrice
    {
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required=Newtonsoft.Json.Required.Always)]
        public int TotalCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("currentContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CurrentContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("previousContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreviousContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dataSetCount", Required=Newtonsoft.Json.Required.Always)]
        public int DataSetCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("data", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Price> Data { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial class DataSetOfUser
    {
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required=Newtonsoft.Json.Required.Always)]
        public int TotalCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("currentContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CurrentContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("previousContinuousToken", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PreviousContinuousToken { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dataSetCount", Required=Newtonsoft.Json.Required.Always)]
        public int DataSetCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("data", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<User> Data { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial class User
    {
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("displayName", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DisplayName { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("roles", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Roles { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("mail", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Mail { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("phone", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Phone { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("accountCode", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AccountCode { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("active", Required=Newtonsoft.Json.Required.Always)]
        public bool Active { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dateCreation", Required=Newtonsoft.Json.Required.Always)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings=true)]
        public System.DateTimeOffset DateCreation { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dateUpdate", Required=Newtonsoft.Json.Required.Always)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings=true)]
        public System.DateTimeOffset DateUpdate { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.18.2.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial class UserModification
    {
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("displayName", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DisplayName { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("roles", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Roles { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("newPassword", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NewPassword { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("mail", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Mail { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("phone", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Phone { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("accountCode", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AccountCode { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("active", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Active { get; set; }
    }
}
