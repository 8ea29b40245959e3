/*
 * Gives COM clients access to metrics. Settings and sending are forwarded to the
 * MetricsDeliveryService injected at construction. Session id, the error-report flag, queue
 * flushing and the finish metric go to the static helpers MetricsUtil and
 * SvcInstallationMetricsHelper. It also supplies new GUID strings and a fixed-prefix SHA-256 hash
 * of a serial number for use as a device identifier.
 */
using System;
using System.Runtime.InteropServices;
using DraneVo.Features.Metrics.Services;
using DraneVo.Features.Metrics.Helper;
using Evritra.VantageService.Utilities.LogUtil;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed class MetricsClient
    {
        private readonly MetricsDeliveryService _metricsDeliveryService;

        /// <summary>
        /// Internal, so only code in this assembly can create it; COM clients receive an existing
        /// instance.
        /// </summary>
        internal MetricsClient(MetricsDeliveryService metricsDeliveryService)
        {
            _metricsDeliveryService = metricsDeliveryService;
        }

        public string AppSessionId => MetricsUtil.TaskSessionId;

        public bool NeedReportError => SvcInstallationMetricsHelper.NeedReportError;

        /// <summary>
        /// Reads and writes go straight through to the delivery service, so a value set here
        /// becomes the service's value.
        /// </summary>
        public int MaxRetryCount
        {
            get => _metricsDeliveryService.MaxRetryCount;
            set => _metricsDeliveryService.MaxRetryCount = value;
        }

        public bool Enabled
        {
            get => _metricsDeliveryService.MetricsEnabled;
            set => _metricsDeliveryService.MetricsEnabled = value;
        }

        public void SendAsync(string metricData)
        {
            // Equivalent to calling SendAsyncEx with empty options.
            _metricsDeliveryService.SendAsync(metricData, string.Empty);
        }

        public void SendAsyncEx(string metricData, string options)
        {
            _metricsDeliveryService.SendAsync(metricData, options);
        }

        public string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        public string GetHashForDeviceID(String serialNumber)
        {
            // The prefix is fixed and SHA-256 is deterministic, so the same serialNumber always
            // yields the same result.
            string hashForDeviceId = "DEVICE_ID_SALT_PLACEHOLDER" + serialNumber;

            string strAlgName = HashAlgorithmNames.Sha256;
            // The UTF-8 bytes are hashed with SHA-256, giving 32 bytes and therefore a
            // 64-character hex string.
            IBuffer buff = CryptographicBuffer.ConvertStringToBinary(hashForDeviceId, BinaryStringEncoding.Utf8);
            HashAlgorithmProvider objAlgProv = HashAlgorithmProvider.OpenAlgorithm(strAlgName);

            // Hash the message
            IBuffer buffHash = objAlgProv.HashData(buff);

            // Verify that the hash length equals the length specified for the algorithm
            if (buffHash.Length != objAlgProv.HashLength)
            {
                Logger.Info("MetricsManager: There was an error creating the hash for DeviceID");
            }

            // Convert the hashed message to a hexadecimal string
            return CryptographicBuffer.EncodeToHexString(buffHash);
        }

        public void Init(string ludpUrl)
        {
            _metricsDeliveryService.Init(ludpUrl);
        }

        public void FlushQueue(bool enable)
        {
            MetricsUtil.FlushQueue(enable);
        }

        public void SendFinishMetric(bool allow)
        {
            SvcInstallationMetricsHelper.SendFinishMetric(allow);
        }
    }
}
