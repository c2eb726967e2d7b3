/*
 * 替身：Windows kernel32.dll 的 INI 配置文件函数，只实现 IOHelper 调用的三个：
 * GetPrivateProfileString、GetPrivateProfileInt、WritePrivateProfileString。
 * Mono 下由 IOControl.dll.config 的 dllmap 把 kernel32.dll 映射到本库（libkernel32.so）。
 * 字符串为 UTF-8；文件名按 Windows 习惯可用“\”分隔，本库将其视为“/”。
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define PATH_MAX_LEN 4096

/* 把 Windows 路径中的“\”换成“/” */
static void unix_path(const char *file_name, char *path)
{
    size_t i;
    for (i = 0; file_name[i] != '\0' && i < PATH_MAX_LEN - 1; i++)
        path[i] = file_name[i] == '\\' ? '/' : file_name[i];
    path[i] = '\0';
}

/* 读取整个文件，文件不存在返回 NULL */
static char *read_file(const char *file_name, long *length)
{
    char path[PATH_MAX_LEN];
    unix_path(file_name, path);
    FILE *fp = fopen(path, "rb");
    if (fp == NULL) return NULL;
    fseek(fp, 0, SEEK_END);
    *length = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    char *text = malloc(*length + 1);
    *length = (long)fread(text, 1, *length, fp);
    text[*length] = '\0';
    fclose(fp);
    return text;
}

/* 去掉首尾空白后比较（不区分大小写），s 长度为 n */
static int same_name(const char *s, size_t n, const char *name)
{
    while (n > 0 && (*s == ' ' || *s == '\t')) { s++; n--; }
    while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r')) n--;
    return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/*
 * 在 text 中查找 [section] 下的 key。
 * 返回 1 表示找到：value、value_len 为值，line_start、line_end 为该行范围。
 * section_end 为该节最后一行之后的位置（节不存在时为 -1）。
 */
static int find_key(const char *text, const char *section, const char *key,
                    const char **value, size_t *value_len, long *line_start, long *line_end, long *section_end)
{
    const char *p = text;
    int in_section = 0;
    *section_end = -1;
    while (*p != '\0')
    {
        const char *eol = strchr(p, '\n');
        size_t len = eol ? (size_t)(eol - p) : strlen(p);
        const char *next = eol ? eol + 1 : p + len;
        const char *s = p;
        while (s < p + len && (*s == ' ' || *s == '\t')) s++;
        if (*s == '[')
        {
            const char *close = memchr(s, ']', p + len - s);
            in_section = close != NULL && same_name(s + 1, close - s - 1, section);
            if (in_section) *section_end = next - text;
        }
        else if (in_section)
        {
            const char *eq = memchr(p, '=', len);
            if (len > 0 && *s != ';') *section_end = next - text;
            if (eq != NULL && same_name(p, eq - p, key))
            {
                const char *v = eq + 1;
                size_t n = p + len - v;
                while (n > 0 && (*v == ' ' || *v == '\t')) { v++; n--; }
                while (n > 0 && (v[n - 1] == ' ' || v[n - 1] == '\t' || v[n - 1] == '\r')) n--;
                *value = v;
                *value_len = n;
                *line_start = p - text;
                *line_end = next - text;
                return 1;
            }
        }
        p = next;
    }
    return 0;
}

/* 读取 [section] 中 key 的值，不存在时取默认值；返回复制的字符数 */
int GetPrivateProfileString(const char *section, const char *key, const char *default_value,
                            char *returned, int size, const char *file_name)
{
    long length, line_start, line_end, section_end;
    const char *value = default_value ? default_value : "";
    size_t value_len = strlen(value);
    char *text = read_file(file_name, &length);
    if (text != NULL)
        find_key(text, section, key, &value, &value_len, &line_start, &line_end, &section_end);
    if (size <= 0) { free(text); return 0; }
    if (value_len > (size_t)size - 1) value_len = size - 1;
    memcpy(returned, value, value_len);
    returned[value_len] = '\0';
    free(text);
    return (int)value_len;
}

/* 读取 [section] 中 key 的整数值，不存在时取默认值 */
int GetPrivateProfileInt(const char *section, const char *key, int default_value, const char *file_name)
{
    char value[64];
    if (GetPrivateProfileString(section, key, "", value, sizeof(value), file_name) == 0)
        return default_value;
    return (int)strtol(value, NULL, 10);
}

/* 写入 [section] 中 key 的值：文件、节、键不存在时创建，存在时替换 */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file_name)
{
    long length = 0, line_start, line_end, section_end = -1;
    const char *old_value;
    size_t old_len;
    char path[PATH_MAX_LEN];
    char *text = read_file(file_name, &length);
    if (text == NULL) text = calloc(1, 1);
    size_t line_size = strlen(section) + strlen(key) + strlen(value) + 8;
    char *line = malloc(line_size);
    if (!find_key(text, section, key, &old_value, &old_len, &line_start, &line_end, &section_end))
        line_start = line_end = section_end >= 0 ? section_end : length;
    if (section_end >= 0)
        snprintf(line, line_size, "%s=%s\n", key, value);
    else
        snprintf(line, line_size, "[%s]\n%s=%s\n", section, key, value);
    unix_path(file_name, path);
    FILE *fp = fopen(path, "wb");
    int ok = fp != NULL;
    if (ok)
    {
        fwrite(text, 1, line_start, fp);
        if (line_start > 0 && text[line_start - 1] != '\n') fputc('\n', fp);
        fputs(line, fp);
        fwrite(text + line_end, 1, length - line_end, fp);
        fclose(fp);
    }
    free(line);
    free(text);
    return ok;
}
