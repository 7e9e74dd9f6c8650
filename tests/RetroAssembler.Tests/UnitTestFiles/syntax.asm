// Source syntax: labels, values, expressions and comments
/* a block comment
   over two lines */
SCREEN  = $0400                 ; label = value
        * = $1000               ; * = address
start:  lda #<message           ; a9 19
        ldx #>message           ; a2 10
        ldy #'A'                ; a0 41
        sta SCREEN+2*3          ; 8d 06 04
        jmp *+3                 ; 4c 0c 10
first   ldx #2                  ; a2 02
@loop   dex                     ; ca
        bne @loop               ; d0 fd
second  ldy #2                  ; a0 02
@loop   dey                     ; 88, a local label of its own
        bne @loop               ; d0 fd
@@wait  nop                     ; ea, a regional label lives on past global labels
third   bne @@wait              ; d0 fd
message .byte (SCREEN >> 8) + 1, 10 - 4 / 2, $f0 & $3c | 1, 3 ^ 1, 1 << 4, 5 > 3, 2 == 3, 1 && 0, 1 || 0, <$1234, >$1234
        .byte 12 / 2 * 3, 10 - 4 + 2, 8 >> 1 << 2 ; left to right
