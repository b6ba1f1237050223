namespace KidsSafeDesktop.Helpers;

/// <summary>
/// Diagnostic strings are expected as "prefix:code[:detail]"; the code is taken from the second
/// field.
/// </summary>
public static class HonorPushCodes
{
    /// <summary>
    /// 把荣耀推送 SDK 的错误码翻译成「失败原因 + 下一步怎么改」。
    /// 看不懂的码原样回退，绝不让翻译函数自己抛异常。
    /// </summary>
    public static string Explain(string diag)
    {
        if (string.IsNullOrWhiteSpace(diag)) return "(无)";
        // Limited to 3 parts so colons inside the trailing detail do not shift the code field.
        var parts = diag.Split(':', 3);
        // With no numeric second field, the input is returned unchanged.
        if (!int.TryParse(parts.Length >= 2 ? parts[1] : "", out int c)) return diag;

        (string why, string fix) = c switch
        {
            10202 => ("证书指纹或包名与开发者服务平台不一致", "到平台核对：①应用包名是否为 com.companyname.kidssafedesktop；②SHA-256 指纹是否已登记。两者必须都与本机安装包一致。"),
            10211 => ("该设备今天注册 token 已达上限", "等第二天再试，不要反复点。"),
            10214 => ("请求过于频繁（荣耀侧频控）", "等几分钟再试。"),
            8001000 => ("设备不支持荣耀推送服务", "必须是荣耀设备，且系统包含荣耀推送服务（部分老系统需升级 Magic UI）。"),
            8001001 => ("禁止在主线程调用", "代码问题，需要改成子线程调用。"),
            8001002 => ("清单未配置 appId", "AndroidManifest.xml 缺少 meta-data: com.hihonor.push.app_id。"),
            8001003 => ("应用证书指纹获取失败", "确认安装包已签名（未被二次处理）。"),
            8001004 => ("找不到要操作的 token", "先成功获取 token，再做删除等操作。"),
            8001005 => ("SDK 未初始化", "需先调用 HonorPushClient.init()。"),
            8002001 => ("绑定推送服务失败", "稍后重试；持续失败多为设备侧服务异常。"),
            8002003 => ("调用服务超时", "设备服务拥堵，稍后重试。"),
            8002006 => ("荣耀推送服务校验失败", "联系荣耀技术支持。"),
            8003004 => ("无效参数（AppId 格式不对）", "检查 meta-data 里的 app_id 是否与 mcs-services.json 一致。"),
            8003006 => ("当前网络不可用", "检查设备网络。"),
            8003007 => ("OOBE 阶段未同意隐私声明", "完成系统首次开机引导后再试。"),
            8003008 => ("接口请求超时", "网络问题，稍后重试。"),
            _ => ("", "")
        };

        // An empty reason marks an unknown code; the original text is kept.
        if (why.Length == 0) return diag;       // 不认识的码：保留原文
        return $"{c}：{why}\n→ {fix}";
    }
}
