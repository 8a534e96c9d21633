namespace ElnoLix.BL.RoyalMail
{
    using System.ServiceModel;
    using System;
    using System.Threading.Tasks;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://rm-manifest.com/2014/01/service", ConfigurationName = "RoyalMail.IPosterUpload")]
    public interface IPosterUpload
    {

        // CODEGEN: Generating message contract since the wrapper name (CreateManifest) of message CreateManifestRequest does not match the default value (CreateManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateManifestResponse")]
        CreateManifestResponse CreateManifest(CreateManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (CreateManifest) of message CreateManifestRequest does not match the default value (CreateManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateManifestResponse")]
        System.Threading.Tasks.Task<CreateManifestResponse> CreateManifestAsync(CreateManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (CreateBatch) of message CreateBatchRequest does not match the default value (CreateBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateBatchResponse")]
        CreateBatchResponse CreateBatch(CreateBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (CreateBatch) of message CreateBatchRequest does not match the default value (CreateBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CreateBatchResponse")]
        System.Threading.Tasks.Task<CreateBatchResponse> CreateBatchAsync(CreateBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (AppendToBatch) of message AppendToBatchRequest does not match the default value (AppendToBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/AppendToBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/AppendToBatchResponse")]
        AppendToBatchResponse AppendToBatch(AppendToBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (AppendToBatch) of message AppendToBatchRequest does not match the default value (AppendToBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/AppendToBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/AppendToBatchResponse")]
        System.Threading.Tasks.Task<AppendToBatchResponse> AppendToBatchAsync(AppendToBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RemoveItemsFromBatch) of message RemoveItemsFromBatchRequest does not match the default value (RemoveItemsFromBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RemoveItemsFromBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RemoveItemsFromBatchResponse")]
        RemoveItemsFromBatchResponse RemoveItemsFromBatch(RemoveItemsFromBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RemoveItemsFromBatch) of message RemoveItemsFromBatchRequest does not match the default value (RemoveItemsFromBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RemoveItemsFromBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RemoveItemsFromBatchResponse")]
        System.Threading.Tasks.Task<RemoveItemsFromBatchResponse> RemoveItemsFromBatchAsync(RemoveItemsFromBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (SubmitBatch) of message SubmitBatchRequest does not match the default value (SubmitBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/SubmitBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/SubmitBatchResponse")]
        SubmitBatchResponse SubmitBatch(SubmitBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (SubmitBatch) of message SubmitBatchRequest does not match the default value (SubmitBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/SubmitBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/SubmitBatchResponse")]
        System.Threading.Tasks.Task<SubmitBatchResponse> SubmitBatchAsync(SubmitBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (CancelBatch) of message CancelBatchRequest does not match the default value (CancelBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CancelBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CancelBatchResponse")]
        CancelBatchResponse CancelBatch(CancelBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (CancelBatch) of message CancelBatchRequest does not match the default value (CancelBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/CancelBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/CancelBatchResponse")]
        System.Threading.Tasks.Task<CancelBatchResponse> CancelBatchAsync(CancelBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RescheduleBatch) of message RescheduleBatchRequest does not match the default value (RescheduleBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RescheduleBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RescheduleBatchResponse")]
        RescheduleBatchResponse RescheduleBatch(RescheduleBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RescheduleBatch) of message RescheduleBatchRequest does not match the default value (RescheduleBatchRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RescheduleBatch", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RescheduleBatchResponse")]
        System.Threading.Tasks.Task<RescheduleBatchResponse> RescheduleBatchAsync(RescheduleBatchRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewManifest) of message ReviewManifestRequest does not match the default value (ReviewManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewManifestResponse")]
        ReviewManifestResponse ReviewManifest(ReviewManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewManifest) of message ReviewManifestRequest does not match the default value (ReviewManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewManifestResponse")]
        System.Threading.Tasks.Task<ReviewManifestResponse> ReviewManifestAsync(ReviewManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ConfirmManifest) of message ConfirmManifestRequest does not match the default value (ConfirmManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ConfirmManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ConfirmManifestResponse")]
        ConfirmManifestResponse ConfirmManifest(ConfirmManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ConfirmManifest) of message ConfirmManifestRequest does not match the default value (ConfirmManifestRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ConfirmManifest", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ConfirmManifestResponse")]
        System.Threading.Tasks.Task<ConfirmManifestResponse> ConfirmManifestAsync(ConfirmManifestRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewUploadActivity) of message ReviewUploadActivityRequest does not match the default value (ReviewUploadActivityRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewUploadActivity", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewUploadActivityResponse")]
        ReviewUploadActivityResponse ReviewUploadActivity(ReviewUploadActivityRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewUploadActivity) of message ReviewUploadActivityRequest does not match the default value (ReviewUploadActivityRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewUploadActivity", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewUploadActivityResponse")]
        System.Threading.Tasks.Task<ReviewUploadActivityResponse> ReviewUploadActivityAsync(ReviewUploadActivityRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewAllUploadActivity) of message ReviewAllUploadActivityRequest does not match the default value (ReviewAllUploadActivityRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewAllUploadActivity", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewAllUploadActivityResponse")]
        ReviewAllUploadActivityResponse ReviewAllUploadActivity(ReviewAllUploadActivityRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ReviewAllUploadActivity) of message ReviewAllUploadActivityRequest does not match the default value (ReviewAllUploadActivityRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewAllUploadActivity", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/ReviewAllUploadActivityResponse")]
        System.Threading.Tasks.Task<ReviewAllUploadActivityResponse> ReviewAllUploadActivityAsync(ReviewAllUploadActivityRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RetrieveActiveSupplyChains) of message RetrieveActiveSupplyChainsRequest does not match the default value (RetrieveActiveSupplyChainsRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveActiveSupplyChains", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveActiveSupplyChainsResponse")]
        RetrieveActiveSupplyChainsResponse RetrieveActiveSupplyChains(RetrieveActiveSupplyChainsRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RetrieveActiveSupplyChains) of message RetrieveActiveSupplyChainsRequest does not match the default value (RetrieveActiveSupplyChainsRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveActiveSupplyChains", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveActiveSupplyChainsResponse")]
        System.Threading.Tasks.Task<RetrieveActiveSupplyChainsResponse> RetrieveActiveSupplyChainsAsync(RetrieveActiveSupplyChainsRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RetrieveAllActiveSupplyChains) of message RetrieveAllActiveSupplyChainsRequest does not match the default value (RetrieveAllActiveSupplyChainsRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveAllActiveSupplyChains", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveAllActiveSupplyChainsResponse")]
        RetrieveAllActiveSupplyChainsResponse RetrieveAllActiveSupplyChains(RetrieveAllActiveSupplyChainsRequest request);

        // CODEGEN: Generating message contract since the wrapper name (RetrieveAllActiveSupplyChains) of message RetrieveAllActiveSupplyChainsRequest does not match the default value (RetrieveAllActiveSupplyChainsRequest)
        [System.ServiceModel.OperationContractAttribute(Action = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveAllActiveSupplyChains", ReplyAction = "http://rm-manifest.com/2014/01/service/IPosterUpload/RetrieveAllActiveSupplyChainsResponse")]
        System.Threading.Tasks.Task<RetrieveAllActiveSupplyChainsResponse> RetrieveAllActiveSupplyChainsAsync(RetrieveAllActiveSupplyChainsRequest request);
    }

}
